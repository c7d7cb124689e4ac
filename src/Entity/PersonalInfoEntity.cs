/*
 * Holds a personal info record: owning account and workspace ids, first and last name, and
 * creation and update times.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;
internal class PersonalInfoEntity
{
    public required string Id { get; set; }
    public required string AccountId { get; set; }
    public required string WorkspaceId { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required DateTime UpdatedAt { get; set; }
}
