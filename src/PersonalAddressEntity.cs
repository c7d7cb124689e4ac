using System;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalAddress record in the database.
/// </summary>
class PersonalAddressEntity
{
    /// <summary>
    /// Gets or sets the unique identifier of the personal address record.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the personal info identifier this address belongs to.
    /// </summary>
    public required string PersonalInfoId { get; set; }

    /// <summary>
    /// Gets or sets the address line.
    /// </summary>
    public required string Address { get; set; }

    /// <summary>
    /// Gets or sets the country.
    /// </summary>
    public required string Country { get; set; }

    /// <summary>
    /// Gets or sets the city.
    /// </summary>
    public required string City { get; set; }

    /// <summary>
    /// Gets or sets the postal code.
    /// </summary>
    public required string PostalCode { get; set; }

    /// <summary>
    /// Gets or sets whether this is the default address.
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
/// Flat row shape whose columns carry an Address prefix, so they stay distinct from other tables'
/// columns when read in one row. Each property must match its query alias exactly.
/// </summary>
class PersonalAddressEntityRaw
{
    public required string AddressId { get; set; }
    public required string AddressPersonalInfoId { get; set; }
    public required string AddressAddress { get; set; }
    public required string AddressCountry { get; set; }
    public required string AddressCity { get; set; }
    public required string AddressPostalCode { get; set; }
    public required bool AddressIsDefault { get; set; }
    public required DateTime AddressCreatedAt { get; set; }
    public required DateTime AddressUpdatedAt { get; set; }

    /// <summary>
    /// Copies every field one to one; if a column is added to the entity, it needs a matching
    /// property and assignment here too.
    /// </summary>
    public PersonalAddressEntity ToPersonalAddressEntity()
    {
        return new PersonalAddressEntity
        {
            Id = AddressId,
            PersonalInfoId = AddressPersonalInfoId,
            Address = AddressAddress,
            Country = AddressCountry,
            City = AddressCity,
            PostalCode = AddressPostalCode,
            IsDefault = AddressIsDefault,
            CreatedAt = AddressCreatedAt,
            UpdatedAt = AddressUpdatedAt,
        };
    }
}
