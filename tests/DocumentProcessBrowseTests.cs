/*
 * Checks search and keyset paging of the admin process list against a known set of processes, on
 * each driver. Seed resets the tables, submits one real process, then copies its row with new ids,
 * accounts, statuses and search texts. Browse calls the list as admin, and Ids reduces the answer
 * to the ordered item ids. The expected lists run from the last seeded copy back to the real
 * process, the same order the keyset test reads back as SearchIndex descending.
 */
using System.Text.Json.Nodes;
using Dapper;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>
/// Search and keyset paging of documentProcess/{processType}/list through each driver's own
/// SQL. Extra processes are copies of the user's real one with other ids, accounts and search texts.
/// </summary>
public abstract class DocumentProcessBrowseTests<THost>(THost host) : DocumentProcessTestBase<THost>(host) where THost : ExampleHost
{
    private const string List = $"/documentProcess/{Process}/list{Ws}";

    /// <summary>The real process ("john smith") plus five copies, and one in another workspace; their ids by search text.</summary>
    private async Task<Dictionary<string, string>> Seed()
    {
        Reset();
        // The real process gets its search text from the default field values.
        var ids = new Dictionary<string, string> { ["john smith"] = (await Json(await SubmitFields()))["response"]!["id"]!.ToString() };
        using var db = Host.Connect();
        // Five copies in the test workspace and one outside it; the outside one must never show up
        // in the list.
        foreach (var (text, status, workspace) in new[] { ("anna lee", "InReview", ExampleHost.Workspace), ("anna maria lee", "PendingSubmit", ExampleHost.Workspace),
                     ("bob stone", "InReview", ExampleHost.Workspace), ("lee anna", "Approved", ExampleHost.Workspace), ("carl annadale", "InReview", ExampleHost.Workspace),
                     ("anna elsewhere", "InReview", Guid.NewGuid().ToString()) })
        {
            ids[text] = Guid.NewGuid().ToString();
            // INSERT … SELECT takes project, process type and documents from the real row, so each
            // copy differs only in the columns given here.
            db.Execute("""
                INSERT INTO PersonalDocumentProcess (Id, ProjectId, AccountId, WorkspaceId, ProcessType, Status, Documents, SearchText)
                SELECT @Id, ProjectId, @AccountId, @Workspace, ProcessType, @Status, Documents, @Text FROM PersonalDocumentProcess WHERE Id = @Source
                """, new { Id = ids[text], AccountId = Guid.NewGuid().ToString(), Workspace = workspace, Status = status, Text = text, Source = ids["john smith"] });
        }
        return ids;
    }

    private async Task<JsonNode> Browse(string query)
    {
        // Called as admin; any status other than 200 fails here, before the body is read.
        var response = await Host.Client("admin-token").GetAsync(List + query);
        Assert.Equal(200, (int)response.StatusCode);
        return await Json(response);
    }

    /// <summary>
    /// Keeps response order, since the assertions compare ordered sequences.
    /// </summary>
    private static List<string> Ids(JsonNode list) => list["items"]!.AsArray().Select(i => i!["id"]!.ToString()).ToList();

    /// <summary>
    /// A case with an empty expected string asserts that nothing matches.
    /// </summary>
    [Theory]
    [InlineData("ANN", "carl annadale,lee anna,anna maria lee,anna lee")] // one word: prefix of any word, input normalised
    [InlineData("mith", "")] // three letters or more: prefix, not substring
    [InlineData(" lee  ann ", "lee anna,anna maria lee,anna lee")] // two words: both prefixes, any order
    [InlineData("anna maria lee", "anna maria lee")] // three words: the phrase
    [InlineData("maria anna lee", "")]
    [InlineData("to", "bob stone")] // under three letters: substring
    public async Task SearchMatchesByWordCountThroughTheDriversSql(string search, string expected)
    {
        var ids = await Seed();
        var found = Ids(await Browse("&search=" + Uri.EscapeDataString(search)));
        Assert.Equal(expected.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => ids[t]), found);
    }

    [Fact]
    public async Task StatusListFiltersByTheStoredStatus()
    {
        var ids = await Seed();
        // Ids are mapped back to their search texts; lee anna is Approved, and the other two are
        // still PendingSubmit.
        Assert.Equal(["lee anna", "anna maria lee", "john smith"], Ids(await Browse("&processStatusList=PendingSubmit,Approved")).Select(id => ids.Single(p => p.Value == id).Key));
        // An unknown status name is refused.
        Assert.Equal(400, (int)(await Host.Client("admin-token").GetAsync(List + "&processStatusList=Bogus")).StatusCode);
    }

    [Fact]
    public async Task KeysetPagingWalksForwardAndBackByTheSearchIndex()
    {
        await Seed();
        using var db = Host.Connect();
        // Six rows r0..r5 by SearchIndex descending. A page of two starting at row k has
        // currentIndex rk, nextIndex r(k+2) when that row exists, and previousIndex rk unless k is
        // 0.
        var rows = db.Query<(string Id, long Index)>("SELECT Id, SearchIndex FROM PersonalDocumentProcess WHERE WorkspaceId = @w ORDER BY SearchIndex DESC", new { w = ExampleHost.Workspace }).ToList();
        Assert.Equal(6, rows.Count);
        void AssertPage(JsonNode page, int first, long? previous, long? next)
        {
            Assert.Equal(rows.Skip(first).Take(2).Select(r => r.Id), Ids(page));
            Assert.Equal((rows[first].Index, previous, next), ((long)page["currentIndex"]!, (long?)page["previousIndex"], (long?)page["nextIndex"]));
        }

        var page1 = await Browse("&pageSize=2");
        AssertPage(page1, 0, null, rows[2].Index);
        // "next" with a nextIndex starts the page at that row.
        var page2 = await Browse($"&pageSize=2&index={page1["nextIndex"]}&indexLinkedTo=next");
        AssertPage(page2, 2, rows[2].Index, rows[4].Index);
        // "current" with a page's own index gives back the same page.
        AssertPage(await Browse($"&pageSize=2&index={page2["currentIndex"]}&indexLinkedTo=current"), 2, rows[2].Index, rows[4].Index);
        AssertPage(await Browse($"&pageSize=2&index={page2["nextIndex"]}&indexLinkedTo=next"), 4, rows[4].Index, null);
        // "previous" with r2's index gives the two rows above it, r0 and r1.
        AssertPage(await Browse($"&pageSize=2&index={page2["previousIndex"]}&indexLinkedTo=previous"), 0, null, rows[2].Index);
        // Any row's index works with "previous": r4's index gives r2 and r3.
        AssertPage(await Browse($"&pageSize=2&index={rows[4].Index}&indexLinkedTo=previous"), 2, rows[2].Index, rows[4].Index);

        // Page size must lie between 1 and 200, and indexLinkedTo accepts only the known words.
        foreach (var bad in new[] { "&pageSize=0", "&pageSize=201", "&indexLinkedTo=later" })
            Assert.Equal(400, (int)(await Host.Client("admin-token").GetAsync(List + bad)).StatusCode);
    }
}

public class PostgreSqlDocumentProcessBrowseTests(PostgreSqlHost host) : DocumentProcessBrowseTests<PostgreSqlHost>(host);
public class MySqlDocumentProcessBrowseTests(MySqlHost host) : DocumentProcessBrowseTests<MySqlHost>(host);
