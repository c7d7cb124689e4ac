/*
 * Runs the example host with its background job on each database driver, then checks what the job
 * did with traced changes by reading the captured log and the change table. LogSink gathers every
 * formatted log line, and BackgroundJobHost plugs it into the host. The tests either cause changes
 * over HTTP or insert change rows directly, then poll until the expected log lines appear and the
 * records are gone. One host serves a whole test class, so the second test reads only the log
 * lines written after it starts.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>Every log line of the host, formatted, so the tests can see what the job and the configurator did.</summary>
public sealed class LogSink : ILoggerProvider, ILogger
{
    /// <summary>
    /// A concurrent queue, because the job writes from its own thread while the test thread reads.
    /// </summary>
    private readonly ConcurrentQueue<string> _lines = new();
    /// <summary>
    /// A snapshot copy, so callers can index and search it while logging goes on.
    /// </summary>
    public string[] Lines => _lines.ToArray();
    /// <summary>
    /// Every category gets this same logger, so all lines land in the one queue.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    /// <summary>
    /// Every level passes, so the job's debug lines are captured too.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;
    /// <summary>
    /// Only the formatted message is kept; level, category and the exception object are dropped, so
    /// tests match whole message texts.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        _lines.Enqueue(formatter(state, exception));
    public void Dispose() { }
}

/// <summary>The example host with its background job running and its logs captured.</summary>
public class BackgroundJobHost : ExampleHost
{
    public LogSink Logs { get; } = new();
    /// <summary>
    /// Starts the host with jobs on, unlike the plain hosts, and adds the sink as a logging
    /// provider through the builder hook.
    /// </summary>
    public BackgroundJobHost(string driver) : base(driver, withJobs: true) =>
        ConfigureBuilder = b => b.ConfigureLogging(l => l.AddProvider(Logs));
}

/// <summary>
/// One host per driver, used as a class fixture.
/// </summary>
public class PostgreSqlBackgroundJobHost() : BackgroundJobHost("PostgreSql");
public class MySqlBackgroundJobHost() : BackgroundJobHost("MySql");

/// <summary>The background job hands each traced change to the configurator and removes its record.</summary>
public abstract class BackgroundJobTests<THost>(THost host) : IClassFixture<THost> where THost : BackgroundJobHost
{
    private const string Query = $"?workspaceId={ExampleHost.Workspace}";
    /// <summary>
    /// Owns the info row the second test inserts; the configurator's log line must name this
    /// account.
    /// </summary>
    private const string AdminAccount = "aaaaaaaa-0000-0000-0000-000000000002";

    [Fact]
    public async Task InfoAndSubmitChangesReachTheConfiguratorWithTheOwnersAccountAndTheirRecordsAreRemoved()
    {
        var client = host.Client();
        var created = await client.PostAsJsonAsync("/info" + Query, new { firstName = "Ada", lastName = "Lovelace" });
        var infoId = (await Json(created)).GetProperty("response").GetProperty("id").GetString()!;
        // A second post to /info answers 200 and is expected to trace InfoUpdated on the same info
        // id, as the expected lines show.
        Assert.Equal(200, (int)(await client.PostAsJsonAsync("/info" + Query, new { firstName = "Ada", lastName = "King" })).StatusCode);
        // Thirty years and ten days back, so the age "30" sent with it matches the birth date.
        var birthDate = DateTime.UtcNow.AddYears(-30).AddDays(-10).ToString("yyyy-MM-dd");
        // Document 1 takes seven field values numbered 1 to 7; documents 2 and 3 take only files.
        await Submit(client, 1, ["ada", "lovelace", "30", birthDate, "Female", "+4712345678", "0150"]);
        await Submit(client, 2, [], "File", "SecondaryFile");
        var process = await Submit(client, 3, [], "File");
        // Once document 3 is in, the process is InReview, which is the one process change expected
        // below.
        Assert.Equal("InReview", process.GetProperty("status").GetString());
        var processId = process.GetProperty("id").GetString()!;

        string[] expected =
        [
            $"Info change InfoCreated of info {infoId} handled for account {ExampleHost.UserAccount}",
            $"Info change InfoUpdated of info {infoId} handled for account {ExampleHost.UserAccount}",
            $"Process change ProcessStatusInReview of process {processId} handled for account {ExampleHost.UserAccount}"
        ];
        // Waits for all three lines, and for no record to remain that is, or is linked to, the
        // info or the process.
        await WaitUntil(() => expected.All(host.Logs.Lines.Contains) && Pending(infoId, processId).Length == 0);
        var lines = host.Logs.Lines.ToList();
        // Both lines are present by now, so neither index is -1 and the comparison is meaningful.
        Assert.True(lines.IndexOf(expected[0]) < lines.IndexOf(expected[1]), "changes are handled in the order they were recorded");
    }

    [Fact]
    public async Task FailingRecordsStayWithoutHoldingBackTheRestAndRecordsWithoutResourceOrAccountAreRemoved()
    {
        // Start of this test's slice of the shared log.
        var from = host.Logs.Lines.Length;
        string infoId = NewId(), strangerInfoId = NewId(), stranger = NewId(), last = NewId();
        var failing = Enumerable.Range(0, 10).Select(_ => NewId()).ToArray();
        // Eight records pointing at ids with no row behind them, alternating Process and Info.
        var missing = Enumerable.Range(0, 8).Select(i => (Id: NewId(), Type: i % 2 == 0 ? "Process" : "Info")).ToArray();
        (string Id, string LinkedToId, string LinkedType, string ChangeType)[] records =
        [
            .. failing.Select(f => (f, infoId, "Info", "NotAChangeType")),
            (stranger, strangerInfoId, "Info", "InfoUpdated"),
            .. missing.Select(m => (m.Id, NewId(), m.Type, m.Type == "Process" ? "ProcessDeleted" : "InfoDeleted")),
            (last, infoId, "Info", "InfoCreated")
        ];
        // A day back, so every CreatedAt lies in the past.
        var start = DateTime.UtcNow.AddDays(-1);
        _ = host.Factory; // the host migrates its database on start, before these rows go in
        using (var db = host.Connect())
        {
            db.Open();
            using var tx = db.BeginTransaction();
            // Only infoId belongs to AdminAccount; strangerInfoId belongs to an account the job is
            // expected not to find.
            db.Execute("INSERT INTO PersonalInfo (Id, AccountId, WorkspaceId, FirstName, LastName) VALUES (@Id, @AccountId, @WorkspaceId, 'Ada', 'Lovelace')",
                new[] { new { Id = infoId, AccountId = AdminAccount, WorkspaceId = ExampleHost.Workspace },
                        new { Id = strangerInfoId, AccountId = "bbbbbbbb-0000-0000-0000-000000000009", WorkspaceId = ExampleHost.Workspace } }, tx);
            // One minute apart, oldest first, so the batch order is known: a first batch of ten failing records.
            db.Execute("INSERT INTO PersonalInfoChanges (Id, LinkedToId, LinkedType, ChangeType, CreatedAt) VALUES (@Id, @LinkedToId, @LinkedType, @ChangeType, @CreatedAt)",
                records.Select((r, i) => new { r.Id, r.LinkedToId, r.LinkedType, r.ChangeType, CreatedAt = start.AddMinutes(i) }), tx);
            // A single commit, so the job sees all twenty records at once.
            tx.Commit();
        }

        // A failing record's message; the literal says "process" even though the record is of type
        // Info.
        var failed = $"Failed to process change record {failing[0]} for process {infoId}";
        // Seeing the message twice shows the failing record came round again on a later pass. The
        // newest record being gone shows it got through despite the ten failures ahead of it.
        await WaitUntil(() => Pending(last).Length == 0 && host.Logs.Lines.Count(l => l == failed) >= 2);

        // Only the ten failing records remain; the stranger's record and the eight without a
        // resource were removed along with the handled one.
        Assert.Equal(failing.Order(), Pending(records.Select(r => r.Id).ToArray()).Order());
        var logs = host.Logs.Lines[from..];
        // The first two passes after the insert report ten and then twenty pending records, of the
        // twenty inserted.
        Assert.Equal(["Found 10 pending change records to process.", "Found 20 pending change records to process."],
            logs.Where(l => l.StartsWith("Found ")).Take(2));
        Assert.Contains($"Auth account not found for record {stranger} type Info", logs);
        Assert.All(missing, m => Assert.Contains($"Resource not found for record {m.Id} type {m.Type}", logs));
        Assert.Contains($"Info change InfoCreated of info {infoId} handled for account {AdminAccount}", logs);
        // The stranger's change never reaches the configurator.
        Assert.DoesNotContain(logs, l => l.Contains(strangerInfoId) && l.StartsWith("Info change"));
    }

    private static string NewId() => Guid.NewGuid().ToString();

    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        // Parsed before the status check, so a failing response shows its body in the assertion
        // message.
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.True(response.IsSuccessStatusCode, json.ToString());
        return json;
    }

    private static async Task<JsonElement> Submit(HttpClient client, int documentNumber, string[] values, params string[] files)
    {
        var form = new MultipartFormDataContent { { new StringContent(documentNumber.ToString()), "DocumentNumber" } };
        for (var i = 0; i < values.Length; i++)
        {
            // Content numbers start at 1, following the position of each value.
            form.Add(new StringContent((i + 1).ToString()), $"ContentFields[{i}].ContentNumber");
            form.Add(new StringContent(values[i]), $"ContentFields[{i}].Value");
        }
        // Three bytes per file; each part takes its form field name from the files argument, with
        // a .jpg file name.
        foreach (var file in files) form.Add(new ByteArrayContent([1, 2, 3]), file, "id.jpg");
        return (await Json(await client.PostAsync("/document/IdentityVerification/submit" + Query, form))).GetProperty("response");
    }

    /// <summary>The ids of the change records that are, or are linked to, one of these ids.</summary>
    private string[] Pending(params string[] ids)
    {
        using var db = host.Connect();
        // Reads the whole change table and filters in memory on either column.
        return db.Query<(string Id, string LinkedToId)>("SELECT Id, LinkedToId FROM PersonalInfoChanges")
            .Where(r => ids.Contains(r.Id) || ids.Contains(r.LinkedToId)).Select(r => r.Id).ToArray();
    }

    /// <summary>Polls for up to 25 s (the job passes every 10 s).</summary>
    private async Task WaitUntil(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            // Checks every 250 ms; on timeout the failure carries the last 30 log lines.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(25), "The background job did not get there within 25 s:\n" + string.Join("\n", host.Logs.Lines.TakeLast(30)));
            await Task.Delay(250);
        }
    }
}

/// <summary>
/// The same tests, run once per driver.
/// </summary>
public class PostgreSqlBackgroundJobTests(PostgreSqlBackgroundJobHost host) : BackgroundJobTests<PostgreSqlBackgroundJobHost>(host);
public class MySqlBackgroundJobTests(MySqlBackgroundJobHost host) : BackgroundJobTests<MySqlBackgroundJobHost>(host);
