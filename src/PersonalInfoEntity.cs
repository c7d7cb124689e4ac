using System;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalInfo record in the database.
/// </summary>
class PersonalInfoEntity
{
    /// <summary>
    /// Gets or sets the unique identifier of the personal info record.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the account identifier that owns this personal info.
    /// </summary>
    public required string AccountId { get; set; }

    /// <summary>
    /// Gets or sets the workspace identifier (nullable).
    /// </summary>
    public required string WorkspaceId { get; set; }

    /// <summary>
    /// Gets or sets the first name.
    /// </summary>
    public required string FirstName { get; set; }

    /// <summary>
    /// Gets or sets the last name.
    /// </summary>
    public required string LastName { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp.
    /// </summary>
    public required DateTime CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    public required DateTime UpdatedAt { get; set; }
}
