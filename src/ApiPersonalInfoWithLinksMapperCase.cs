/*
 * Copies a personal info entity, together with its addresses and phones, into response objects
 * field by field.
 */
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo;

internal sealed class ApiPersonalInfoWithLinksMapperCase :
    IMapperFromCase<PersonalInfoResponse, PersonalInfoWithLinksEntity>
{
    /// <summary>
    /// The context is ignored. Each address and phone becomes one new response object, and the
    /// entity's order is kept.
    /// </summary>
    public PersonalInfoResponse MapFromModel(PersonalInfoWithLinksEntity entity, object? context)
    {
        return new PersonalInfoResponse
        {
            Id = entity.Id,
            AccountId = entity.AccountId,
            WorkspaceId = entity.WorkspaceId,
            FirstName = entity.FirstName,
            LastName = entity.LastName,
            Addresses = entity.Addresses.Select(a => new PersonalAddressResponse
            {
                Id = a.Id,
                PersonalInfoId = a.PersonalInfoId,
                Address = a.Address,
                City = a.City,
                Country = a.Country,
                PostalCode = a.PostalCode,
                IsDefault = a.IsDefault
            }).ToList(),
            Phones = entity.Phones.Select(ph => new PersonalPhoneResponse
            {
                Id = ph.Id,
                PersonalInfoId = ph.PersonalInfoId,
                PhoneNumber = ph.PhoneNumber,
                IsDefault = ph.IsDefault
            }).ToList()
        };
    }
}
