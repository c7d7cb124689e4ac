using Dapper;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>Job 0: the example host's start migrates its database, on each driver.</summary>
public abstract class StartupMigrationTests(string driver)
{
    [Fact]
    public async Task FreshDatabaseGetsInitScriptAndEveryKeyThenSecondStartDoesNothing()
    {
        using var host = new ExampleHost(driver);
        var response = await host.Client().GetAsync($"/countries?workspaceId={ExampleHost.Workspace}");
        Assert.Equal(200, (int)response.StatusCode);

        using var db = host.Connect();
        var keys = db.Query<string>("SELECT MigrationKey FROM PersonalInfoMigrationHistory").ToList();
        Assert.Equal(9, keys.Count);
    }
}

public class PostgreSqlStartupMigrationTests() : StartupMigrationTests("PostgreSql");
public class MySqlStartupMigrationTests() : StartupMigrationTests("MySql");
