/*
 * Holds fixed names for this module's unit of work, database migrator and driver options, plus two
 * folder names, one for personal info and one for processes.
 */
namespace Jalvavik.Api.PersonalInfo.Abstract;

public static class ApiPersonalInfoConsts
{
    public const string UnitOfWorkName = "ApiPersonalInfoUnitOfWork";
    public const string DbMigratorName = "ApiPersonalInfoDbMigrator";
    public const string DbDriverOptions = "ApiPersonalInfoDbDriverOptions";

    public const string PersonalInfoFolder = "personalInfoFolder";
    public const string PersonalInfoProcessFolder = "personalInfoProcessFolder";
}
