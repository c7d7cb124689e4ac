/*
 * Copies a stored personal-info entity into its response shape. Each address and each phone
 * becomes a new response object in a new list, and the mapping context is ignored.
 */
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;

internal sealed class ApiPersonalInfoWithLinksMapperCase : IMapperFromCase<PersonalInfoResponse, PersonalInfoWithLinksEntity>
{
    public PersonalInfoResponse MapFromModel(PersonalInfoWithLinksEntity entity, object? context)
    {
        // Addresses and Phones are enumerated at once with ToList, so the response holds its own
        // lists rather than a view over the entity's collections.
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
                FullName = a.FullName,
                City = a.City,
                Country = a.Country,
                State = a.State,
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
