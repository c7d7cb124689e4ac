/*
 * An extension method that registers five mapping cases on TypeMapperOptions. Each case pairs a
 * response type with the source type it is built from.
 */
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;
using Jalvavik.Core.Mapper.Dependency;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper;

internal static class PersonalInfoApiMapperCasesInjector
{
    public static void AddPersonalInfoApiMapperCases(this TypeMapperOptions mapperOptions)
    {
        mapperOptions.AddCase<PersonalInfoResponse, PersonalInfoWithLinksEntity>(new ApiPersonalInfoWithLinksMapperCase());
        // DocumentProcessResponse gets two cases, one from the template type and one from the
        // stored process entity, each registered under a different source type.
        mapperOptions.AddCase<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(new ApiPersonalInfoDocumentProcessMapperCase());
        mapperOptions.AddCase<DocumentProcessResponse, PersonalDocumentProcessEntity>(new PersonalDocumentProcessEntityMapperCase());
        mapperOptions.AddCase<PersonalAddressResponse, PersonalAddressEntity>(new ApiPersonalAddressEntityMapperCase());
        mapperOptions.AddCase<PersonalPhoneResponse, PersonalPhoneEntity>(new ApiPersonalPhoneEntityMapperCase());
    }
}
