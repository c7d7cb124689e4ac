/*
 * Describes a saved phone number of a personal info record in the same two shapes as the address
 * entity: a plain one and a raw one whose names carry the Phone prefix and map back one to one.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;

internal class PersonalPhoneEntity
{
    public required string Id { get; set; }
    public required string PersonalInfoId { get; set; }
    public required string PhoneNumber { get; set; }
    public required bool IsDefault { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required DateTime UpdatedAt { get; set; }
}

internal class PersonalPhoneEntityRaw
{
    public required string PhoneId { get; set; }
    public required string PhonePersonalInfoId { get; set; }
    public required string PhonePhoneNumber { get; set; }
    public required bool PhoneIsDefault { get; set; }
    public required DateTime PhoneCreatedAt { get; set; }
    public required DateTime PhoneUpdatedAt { get; set; }

    /// <summary>
    /// Copies each prefixed value to its unprefixed property unchanged, e.g. PhoneIsDefault to
    /// IsDefault. Required properties added to the plain class must also be set here.
    /// </summary>
    public PersonalPhoneEntity ToPersonalPhoneEntity()
    {
        return new PersonalPhoneEntity()
        {
            Id = PhoneId,
            PersonalInfoId = PhonePersonalInfoId,
            PhoneNumber = PhonePhoneNumber,
            IsDefault = PhoneIsDefault,
            CreatedAt = PhoneCreatedAt,
            UpdatedAt = PhoneUpdatedAt
        };
    }
}
