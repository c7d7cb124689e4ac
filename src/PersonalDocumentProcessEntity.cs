using System;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalDocumentProcess record in the database.
/// </summary>
class PersonalDocumentProcessEntity
{
    /// <summary>
    /// Gets or sets the unique identifier of the process.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the account identifier.
    /// </summary>
    public required string AccountId { get; set; }

    /// <summary>
    /// Gets or sets the workspace identifier (nullable).
    /// </summary>
    public required string WorkspaceId { get; set; }

    /// <summary>
    /// Gets or sets the process status.
    /// </summary>
    public required string Status { get; set; }

    /// <summary>
    /// Gets or sets the process type.
    /// </summary>
    public required string ProcessType { get; set; }

    /// <summary>
    /// Gets or sets the documents as JSON string.
    /// </summary>
    public required string Documents { get; set; }

    /// <summary>
    /// Gets or sets the blocked note (nullable).
    /// </summary>
    public required string BlockedNote { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp.
    /// </summary>
    public required DateTime CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    public required DateTime UpdatedAt { get; set; }
}
