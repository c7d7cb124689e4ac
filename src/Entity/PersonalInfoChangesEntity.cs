/*
 * A change record that the background service routes by LinkedType, loads by LinkedToId and parses
 * ChangeType from.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;

internal class PersonalInfoChangesEntity
{
    public required string Id { get; set; }
    public required string LinkedToId { get; set; }
    public required string LinkedType { get; set; }
    public required string ChangeType { get; set; }
    public required DateTime CreatedAt { get; set; }
}
