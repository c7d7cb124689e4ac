/*
 * Holds a document process record as plain values: owner ids, status and process type as strings,
 * all documents in a single string, a blocked note, and search text with a numeric search index.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;

internal class PersonalDocumentProcessEntity
{
    public required string Id { get; set; }
    /// <summary>
    /// GetCallerIdentity rebuilds a caller identity from this ProjectId, AccountId and WorkspaceId.
    /// </summary>
    public required string ProjectId { get; set; }
    public required string AccountId { get; set; }
    public required string WorkspaceId { get; set; }
    public required string Status { get; set; }
    public required string ProcessType { get; set; }
    public required string Documents { get; set; }
    public required string BlockedNote { get; set; }
    public required string SearchText { get; set; }
    public required long SearchIndex { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required DateTime UpdatedAt { get; set; }
}
