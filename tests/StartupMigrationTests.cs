/*
 * Integration tests that start the example host against a real database for each driver and check
 * what its startup migration leaves behind. The fresh-database test expects every key in
 * PersonalInfoMigrationHistory and a NOT NULL ProjectId, then checks that a second start leaves
 * the history unchanged. The old-schema test seeds tables and the first keys from a SQL script,
 * then checks that the pending cases run and that the old rows still read through the API. The
 * failing-case test seeds a process with an unknown account and checks that the start throws
 * without recording the failing key. It also checks that a later start completes once the data is
 * corrected.
 */
using System.Data.Common;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Dapper;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>
/// The example host's start migrates its database in one transaction, on each driver. The older
/// databases come from tests/Data/old-schema-*.sql: the first three keys recorded, rows of the example's user.
/// </summary>
public abstract class StartupMigrationTests(string driver)
{
    private const string W = ExampleHost.Workspace;
    private const string Project = "11111111-1111-1111-1111-111111111111";
    private const string OldProcess = "cccccccc-0000-0000-0000-000000000003";
    /// <summary>
    /// Key of the case that fills ProjectId from the account; the failure test asserts it is not
    /// recorded.
    /// </summary>
    private const string SetProjectIdKey = "20260405000001_set_PersonalDocumentProcess_ProjectId";
    /// <summary>
    /// Keys the old-schema script records; compared with the sorted history, so they must stay in
    /// key order.
    /// </summary>
    private static readonly string[] OldKeys =
    [
        "20251122132000_add_PersonalInfoChangesTable",
        "20251122140000_add_PersonalAddress_IsDefault",
        "20251122140001_add_PersonalPhone_IsDefault",
    ];

    /// <summary>
    /// Runs the driver's script plus extraSql as one batch before anything starts the app, so
    /// extraSql can insert into tables the script creates; any driver other than "MySql" gets the
    /// PostgreSQL script.
    /// </summary>
    private ExampleHost OldSchemaHost(string extraSql = "")
    {
        var host = new ExampleHost(driver);
        using var db = host.Connect();
        var file = driver == "MySql" ? "old-schema-mysql.sql" : "old-schema-postgresql.sql";
        db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)) + extraSql);
        return host;
    }

    /// <summary>
    /// Keys begin with a timestamp, so sorting them gives the order in which they were added.
    /// </summary>
    private static List<string> Keys(DbConnection db) =>
        db.Query<string>("SELECT MigrationKey FROM PersonalInfoMigrationHistory ORDER BY MigrationKey").ToList();

    /// <summary>
    /// Both sides are lowered because PostgreSQL folds unquoted names to lowercase while MySQL
    /// keeps them as written; the schema filter limits the query to the connected database.
    /// </summary>
    private string ColumnsSql => "SELECT lower(column_name) FROM information_schema.columns WHERE table_schema = " +
        (driver == "MySql" ? "DATABASE()" : "current_schema()") + " AND lower(table_name) = lower(@table)";

    private List<string> Columns(DbConnection db, string table) =>
        db.Query<string>(ColumnsSql + " ORDER BY 1", new { table }).ToList();

    /// <summary>
    /// Reuses the column query but selects is_nullable, giving "YES" or "NO"; QuerySingle throws if
    /// the column does not exist.
    /// </summary>
    private string ProjectIdNullable(DbConnection db) => db.QuerySingle<string>(
        ColumnsSql.Replace("lower(column_name)", "is_nullable") + " AND lower(column_name) = 'projectid'", new { table = "PersonalDocumentProcess" });

    /// <summary>
    /// The status and body go into the assertion message so a failing call shows the server's
    /// reply; GetProperty throws if the property is missing.
    /// </summary>
    private static async Task<JsonElement> GetOk(HttpClient client, string url, string property = "response")
    {
        var response = await client.GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
        return JsonDocument.Parse(body).RootElement.GetProperty(property);
    }

    [Fact]
    public async Task FreshDatabaseGetsInitScriptAndEveryKeyThenSecondStartDoesNothing()
    {
        using var host = new ExampleHost(driver);
        var client = host.Client();
        // This first request starts the host, which runs the migration before answering.
        Assert.Equal(200, (int)(await client.GetAsync($"/countries?workspaceId={W}")).StatusCode);
        var post = await client.PostAsJsonAsync($"/info?workspaceId={W}", new { firstName = "Ana", lastName = "Fresh" });
        Assert.Equal(200, (int)post.StatusCode);

        using var db = host.Connect();
        var history = db.Query<(string Key, DateTime AppliedAt)>("SELECT MigrationKey, AppliedAt FROM PersonalInfoMigrationHistory ORDER BY MigrationKey").ToList();
        // Nine is the full key count: the init script plus every case.
        Assert.Equal(9, history.Count);
        Assert.Equal("NO", ProjectIdNullable(db));

        // A second start on the same database finds nothing pending: no case reruns, nothing is re-recorded, data stays.
        host.Factory.Dispose();
        using var second = host.Start();
        // AppliedAt is compared as well, so re-recording a key would change its timestamp and fail
        // here.
        Assert.Equal(history, db.Query<(string Key, DateTime AppliedAt)>("SELECT MigrationKey, AppliedAt FROM PersonalInfoMigrationHistory ORDER BY MigrationKey"));
        var client2 = second.CreateClient();
        client2.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "user-token");
        Assert.Equal("Fresh", (await GetOk(client2, $"/info?workspaceId={W}")).GetProperty("lastName").GetString());
    }

    [Fact]
    public async Task OlderDatabaseGetsPendingCasesAndProjectIdFromTheAccountAndOldRowsStayReadable()
    {
        using var host = OldSchemaHost();
        var client = host.Client();

        using var db = host.Connect();
        // Three old keys plus six pending ones give the same nine as a fresh database.
        Assert.Equal(9, Keys(db).Count);
        Assert.Equal("NO", ProjectIdNullable(db));
        var row = db.QuerySingle<(string ProjectId, long SearchIndex, string SearchText)>("SELECT ProjectId, SearchIndex, SearchText FROM PersonalDocumentProcess");
        Assert.Equal(Project, row.ProjectId);
        // Rows that existed before the cases get a positive SearchIndex and an empty SearchText.
        Assert.True(row.SearchIndex > 0);
        Assert.Equal("", row.SearchText);

        var address = (await GetOk(client, $"/info?workspaceId={W}")).GetProperty("addresses").EnumerateArray().Single();
        Assert.Equal("Old Street 1", address.GetProperty("address").GetString());
        // Address columns added by later cases read back as empty strings for old rows.
        Assert.Equal("", address.GetProperty("fullName").GetString());
        Assert.Equal("", address.GetProperty("state").GetString());

        var current = await GetOk(client, $"/documentProcess/IdentityVerification/current?workspaceId={W}");
        Assert.Equal(OldProcess, current.GetProperty("id").GetString());
        Assert.Equal(Project, current.GetProperty("projectId").GetString());
        Assert.Contains("old/front.png", current.GetRawText());

        // The admin's list filters by ProjectId and pages by SearchIndex, the columns the cases added.
        var admin = host.Client("admin-token");
        var list = await GetOk(admin, $"/documentProcess/IdentityVerification/list?workspaceId={W}&processStatusList=PendingSubmit&search=", "items");
        Assert.Equal(OldProcess, list.EnumerateArray().Single().GetProperty("id").GetString());
    }

    [Fact]
    public async Task FailingCaseStopsTheStartUnrecordedAndAFixedDatabaseStartsLater()
    {
        // A process whose account the account service does not know: the ProjectId code case throws.
        using var host = OldSchemaHost(
            "INSERT INTO PersonalDocumentProcess (Id, AccountId, WorkspaceId, ProcessType, Status, Documents) VALUES " +
            $"('cccccccc-0000-0000-0000-000000000004', 'aaaaaaaa-0000-0000-0000-0000000000ff', '{W}', 'IdentityVerification', 'PendingSubmit', '[]');");
        using var db = host.Connect();
        var addressColumns = Columns(db, "PersonalAddress");
        var processColumns = Columns(db, "PersonalDocumentProcess");

        // Start runs the migration synchronously, so the case's exception surfaces here.
        var error = Record.Exception(() => host.Start());
        Assert.NotNull(error);
        Assert.Contains("Invalid account id aaaaaaaa-0000-0000-0000-0000000000ff", error.ToString());

        var keys = Keys(db);
        Assert.DoesNotContain(SetProjectIdKey, keys);
        // Neither driver ends up with the state column, so the case that adds it comes after the
        // failing one.
        Assert.DoesNotContain("state", Columns(db, "PersonalAddress"));
        if (driver == "PostgreSql")
        {
            // Everything rolled back: the history and the schema are the old ones.
            Assert.Equal(OldKeys, keys);
            Assert.Equal(processColumns, Columns(db, "PersonalDocumentProcess"));
            Assert.Equal(addressColumns, Columns(db, "PersonalAddress"));
        }
        else
        {
            // MariaDB commits each ALTER TABLE at once, so the cases before the failing one stay applied with their keys.
            Assert.Equal(OldKeys.Length + 3, keys.Count);
            // The column exists but is still nullable, because it is made NOT NULL only after the
            // fill succeeds.
            Assert.Equal("YES", ProjectIdNullable(db));
        }

        // Once the account is known the next start completes from where the history stands.
        db.Execute("UPDATE PersonalDocumentProcess SET AccountId = @Account WHERE Id = 'cccccccc-0000-0000-0000-000000000004'", new { Account = ExampleHost.UserAccount });
        // A new client starts the host again, and this start resumes from the recorded keys.
        await GetOk(host.Client(), $"/documentProcess/IdentityVerification/current?workspaceId={W}");
        Assert.Equal(9, Keys(db).Count);
        Assert.Equal(Project, db.QuerySingle<string>("SELECT ProjectId FROM PersonalDocumentProcess WHERE Id = 'cccccccc-0000-0000-0000-000000000004'"));
    }
}

/// <summary>
/// Each subclass runs every test above with one driver name.
/// </summary>
public class PostgreSqlStartupMigrationTests() : StartupMigrationTests("PostgreSql");
public class MySqlStartupMigrationTests() : StartupMigrationTests("MySql");
