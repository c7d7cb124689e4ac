/*
 * Gives each test class a running example host backed by a newly created database and a temporary
 * files folder, both removed on Dispose. The constructor creates the database through the server's
 * maintenance database. Start hands the driver, connection string and files folder to the host
 * through environment variables, and Client makes bearer-token HTTP clients against it. Those
 * variables are process-wide, so the assembly attribute turns off parallel test runs and two hosts
 * never overwrite each other's settings.
 */
using System.Data.Common;
using System.Net.Http.Headers;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using MySqlConnector;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>
/// The example host on a database of its own (created here, dropped on dispose) on the local
/// PostgreSQL or MariaDB server that scripts/db.sh starts. The driver is the one the example's
/// configurator reads from the environment.
/// </summary>
public class ExampleHost : IDisposable
{
    public const string Workspace = "33333333-3333-3333-3333-333333333333";
    public const string UserAccount = "aaaaaaaa-0000-0000-0000-000000000001";

    public string Driver { get; }
    /// <summary>
    /// Twelve lowercase hex characters after the prefix give a 20-character name of letters, digits
    /// and underscores, which works unquoted in CREATE and DROP DATABASE on both servers.
    /// </summary>
    public string Database { get; } = "jv_test_" + Guid.NewGuid().ToString("N")[..12];
    public string FilesRoot { get; } = Path.Combine(Path.GetTempPath(), "jv_files_" + Guid.NewGuid().ToString("N"));
    private readonly bool _withJobs;
    /// <summary>Extra configuration of the host's builder (e.g. logging), applied by Start.</summary>
    public Action<IWebHostBuilder>? ConfigureBuilder { get; init; }
    private WebApplicationFactory<Program>? _factory;

    public ExampleHost(string driver, bool withJobs = false)
    {
        Driver = driver;
        _withJobs = withJobs;
        // The new database does not exist yet, so the statement runs on the server's maintenance
        // database.
        using var admin = Connect(Driver == "MySql" ? "mysql" : "postgres");
        admin.Execute($"CREATE DATABASE {Database}");
    }

    /// <summary>
    /// Pooling=false makes disposing a connection close it on the server, so no idle pooled session
    /// keeps the test database in use when Dispose drops it.
    /// </summary>
    public string ConnectionString(string? database = null) => Driver == "MySql"
        ? $"Server=127.0.0.1;Port=3306;Database={database ?? Database};User ID=jalvavik;Password=jalvavik;Pooling=false"
        : $"Host=127.0.0.1;Port=5432;Database={database ?? Database};Username=jalvavik;Password=jalvavik;Pooling=false";

    public DbConnection Connect(string? database = null) => Driver == "MySql"
        ? new MySqlConnection(ConnectionString(database))
        : new NpgsqlConnection(ConnectionString(database));

    /// <summary>The running host; started on first use, which runs the startup migrations.</summary>
    public WebApplicationFactory<Program> Factory => _factory ??= Start();

    public WebApplicationFactory<Program> Start()
    {
        // The double underscore is the configuration key separator, so the host reads these as
        // Database:Driver and Database:ConnectionString; they must be set before the host is
        // built.
        Environment.SetEnvironmentVariable("Database__Driver", Driver);
        Environment.SetEnvironmentVariable("Database__ConnectionString", ConnectionString());
        Environment.SetEnvironmentVariable("FilesRoot", FilesRoot);
        var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.ConfigureServices(services =>
        {
            // Without jobs the hosted services are removed, so no background work runs during
            // request tests.
            if (!_withJobs) services.RemoveAll<IHostedService>();
        }));
        if (ConfigureBuilder != null) factory = factory.WithWebHostBuilder(ConfigureBuilder);
        factory.Services.GetService(typeof(object)); // builds the host now
        return factory;
    }

    public HttpClient Client(string? token = "user-token")
    {
        var client = Factory.CreateClient();
        // A null token leaves the Authorization header off, which is how the tests get a 401.
        if (token != null) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public void Dispose()
    {
        // The host goes first so its connections are closed before the drop; on PostgreSQL, WITH
        // (FORCE) also ends any sessions still attached.
        _factory?.Dispose();
        using var admin = Connect(Driver == "MySql" ? "mysql" : "postgres");
        admin.Execute($"DROP DATABASE IF EXISTS {Database}" + (Driver == "MySql" ? "" : " WITH (FORCE)"));
        if (Directory.Exists(FilesRoot)) Directory.Delete(FilesRoot, true);
    }
}

public class PostgreSqlHost() : ExampleHost("PostgreSql");
public class MySqlHost() : ExampleHost("MySql");
