using System;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalInfoChanges record in the database.
/// </summary>
class PersonalInfoChangesEntity
{
    /// <summary>
    /// Gets or sets the unique identifier of the change record.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the entity that the change is linked to.
    /// </summary>
    public required string LinkedToId { get; set; }

    /// <summary>
    /// Gets or sets the type of entity that the change is linked to.
    /// </summary>
    public required string LinkedType { get; set; }

    /// <summary>
    /// Gets or sets the type of change.
    /// </summary>
    public required string ChangeType { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp.
    /// </summary>
    public required DateTime CreatedAt { get; set; }
}
