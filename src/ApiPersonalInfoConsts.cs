/*
 * Key strings shared by registration and resolution, plus folder identifiers. A keyed service can
 * be resolved only when both sides use the same key string.
 */
namespace Jalvavik.Api.PersonalInfo
{
    public static class ApiPersonalInfoConsts
    {
        public const string UnitOfWorkName = "ApiPersonalInfoUnitOfWork";
        public const string DbMigratorName = "ApiPersonalInfoDbMigrator";
        public const string DbDriverOptions = "ApiPersonalInfoDbDriverOptions";
        public const string PersonalInfoFolder = "personalInfoFolder";
        public const string PersonalInfoProcessFolder = "personalInfoProcessFolder";
    }
}
