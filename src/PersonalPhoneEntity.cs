using System;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalPhone record in the database.
/// </summary>
class PersonalPhoneEntity
{
    /// <summary>
    /// Gets or sets the unique identifier of the personal phone record.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the personal info identifier this phone belongs to.
    /// </summary>
    public required string PersonalInfoId { get; set; }

    /// <summary>
    /// Gets or sets the phone number.
    /// </summary>
    public required string PhoneNumber { get; set; }

    /// <summary>
    /// Gets or sets whether this is the default phone.
    /// </summary>
    public required bool IsDefault { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp.
    /// </summary>
    public required DateTime CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    public required DateTime UpdatedAt { get; set; }
}

/// <summary>
/// Flat row shape whose columns carry a Phone prefix, so they stay distinct from other columns in
/// the same row. Property names must match the query aliases.
/// </summary>
class PersonalPhoneEntityRaw
{
    public required string PhoneId { get; set; }
    public required string PhonePersonalInfoId { get; set; }
    public required string PhonePhoneNumber { get; set; }
    public required bool PhoneIsDefault { get; set; }
    public required DateTime PhoneCreatedAt { get; set; }
    public required DateTime PhoneUpdatedAt { get; set; }

    /// <summary>
    /// One to one copy; keep it in step with PersonalPhoneEntity whenever that entity gains a
    /// field.
    /// </summary>
    public PersonalPhoneEntity ToPersonalPhoneEntity()
    {
        return new PersonalPhoneEntity
        {
            Id = PhoneId,
            PersonalInfoId = PhonePersonalInfoId,
            PhoneNumber = PhonePhoneNumber,
            IsDefault = PhoneIsDefault,
            CreatedAt = PhoneCreatedAt,
            UpdatedAt = PhoneUpdatedAt,
        };
    }
}
