/*
 * Copies a stored phone entity field by field into a phone response, ignoring the mapping context.
 */
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;

internal sealed class ApiPersonalPhoneEntityMapperCase : IMapperFromCase<PersonalPhoneResponse, PersonalPhoneEntity>
{
    public PersonalPhoneResponse MapFromModel(PersonalPhoneEntity entity, object? context)
    {
        return new PersonalPhoneResponse
        {
            Id = entity.Id,
            PersonalInfoId = entity.PersonalInfoId,
            PhoneNumber = entity.PhoneNumber,
            IsDefault = entity.IsDefault,
        };
    }
}
