/*
 * Turns a stored address entity into the address response by copying its fields one to one. The
 * context argument is ignored, and CreatedAt and UpdatedAt are not carried over.
 */
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;

internal sealed class ApiPersonalAddressEntityMapperCase : IMapperFromCase<PersonalAddressResponse, PersonalAddressEntity>
{
    public PersonalAddressResponse MapFromModel(PersonalAddressEntity entity, object? context)
    {
        return new PersonalAddressResponse
        {
            Id = entity.Id,
            PersonalInfoId = entity.PersonalInfoId,
            Address = entity.Address,
            FullName = entity.FullName,
            City = entity.City,
            Country = entity.Country,
            State = entity.State,
            PostalCode = entity.PostalCode,
            IsDefault = entity.IsDefault
        };
    }
}
