/*
 * Registers the three mapper cases of this module on the type mapper options: personal info,
 * template-based processes and entity-based processes.
 */
using Jalvavik.Core.Mapper.Dependency;

namespace Jalvavik.Api.PersonalInfo;

internal static class PersonalInfoApiMapperCasesInjector
{
    public static void AddPersonalInfoApiMapperCases(this TypeMapperOptions mapperOptions)
    {
        mapperOptions.AddCase(new ApiPersonalInfoWithLinksMapperCase());
        mapperOptions.AddCase(new ApiPersonalInfoDocumentProcessMapperCase());
        mapperOptions.AddCase(new PersonalDocumentProcessEntityMapperCase());
    }
}
