/*
 * Describes a saved address of a personal info record in two shapes: a plain one and a raw one
 * that carries the same eleven values under names prefixed with Address. The raw shape becomes the
 * plain one through a straight property-by-property mapping, so the two classes must gain or lose
 * properties together.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;

internal class PersonalAddressEntity
{
    public required string Id { get; set; }
    public required string PersonalInfoId { get; set; }
    public required string Address { get; set; }
    public required string FullName { get; set; }
    public required string Country { get; set; }
    public required string State { get; set; }
    public required string City { get; set; }
    public required string PostalCode { get; set; }
    public required bool IsDefault { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required DateTime UpdatedAt { get; set; }
}

internal class PersonalAddressEntityRaw
{
    public required string AddressId { get; set; }
    public required string AddressPersonalInfoId { get; set; }
    public required string AddressAddress { get; set; }
    public required string AddressFullName { get; set; }
    public required string AddressCountry { get; set; }
    public required string AddressState { get; set; }
    public required string AddressCity { get; set; }
    public required string AddressPostalCode { get; set; }
    public required bool AddressIsDefault { get; set; }
    public required DateTime AddressCreatedAt { get; set; }
    public required DateTime AddressUpdatedAt { get; set; }

    /// <summary>
    /// Assigns each prefixed property to its unprefixed counterpart with no check or conversion,
    /// e.g. AddressIsDefault to IsDefault. Because every target property is required, adding one to
    /// PersonalAddressEntity without setting it here stops this initializer from compiling.
    /// </summary>
    public PersonalAddressEntity ToPersonalAddressEntity()
    {
        return new PersonalAddressEntity()
        {
            Id = AddressId,
            PersonalInfoId = AddressPersonalInfoId,
            Address = AddressAddress,
            FullName = AddressFullName,
            Country = AddressCountry,
            State = AddressState,
            City = AddressCity,
            PostalCode = AddressPostalCode,
            IsDefault = AddressIsDefault,
            CreatedAt = AddressCreatedAt,
            UpdatedAt = AddressUpdatedAt
        };
    }
}
