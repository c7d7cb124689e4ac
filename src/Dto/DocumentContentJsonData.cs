/*
 * Stored form of a document's content: type as text, its fields, and optional primary and
 * secondary file links.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentJsonData
{
    public required string ContentType { get; set; }
    public required IList<DocumentContentFieldsJsonData> ContentFields { get; set; }
    public string? FileUrl { get; set; }
    public string? SecondaryFileUrl { get; set; }
}
