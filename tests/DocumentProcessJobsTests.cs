/*
 * Drives the identity-verification document process of the example host over HTTP on each driver,
 * resetting processes, change records and stored files in each test. DocumentProcessTestBase holds
 * the shared helpers: default form posts for the field document (1) and the file documents (2 and
 * 3), admin calls, readers for a process's documents and sorted change types, and the path where
 * an upload lands. The tests check the status moves made by submit, skip, review, block, clear and
 * delete, what each call refuses, and which change types get recorded. The default client is the
 * process owner, and "admin-token" calls as admin.
 */
using System.Data;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dapper;
using Jalvavik.Api.Data;
using Jalvavik.Api.PersonalInfo.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>Helpers for the document-process tests: one example host per test class, emptied by each test.</summary>
public abstract class DocumentProcessTestBase<THost>(THost host) : IClassFixture<THost> where THost : ExampleHost
{
    /// <summary>
    /// Added to every call that is scoped to the test workspace.
    /// </summary>
    protected const string Ws = "?workspaceId=" + ExampleHost.Workspace;
    protected const string Process = "IdentityVerification";
    protected const string Folder = "personalInfoProcessFolder";
    protected readonly THost Host = host;

    /// <summary>An age that fits the default birth date, so ValidContentFieldsAsync passes.</summary>
    protected static readonly string Age = ((int)((DateTime.UtcNow - new DateTime(1990, 5, 15)).TotalDays / 365.25)).ToString();

    /// <summary>Each test starts with no processes and no change records (the host is shared by the class).</summary>
    protected void Reset()
    {
        _ = Host.Factory; // started first: its start migrates the database
        using var db = Host.Connect();
        // Both tables are emptied in one command.
        db.Execute("DELETE FROM PersonalDocumentProcess; DELETE FROM PersonalInfoChanges;");
        // Stored uploads are removed as well, so a test's file listings show only its own files.
        if (Directory.Exists(Path.Combine(Host.FilesRoot, Folder))) Directory.Delete(Path.Combine(Host.FilesRoot, Folder), true);
    }

    /// <summary>
    /// No status check here, so tests can read the message of a refused call.
    /// </summary>
    protected static async Task<JsonNode> Json(HttpResponseMessage response) => JsonNode.Parse(await response.Content.ReadAsStringAsync())!;

    protected Task<HttpResponseMessage> SubmitFields(params (int Number, string? Value)[] overrides)
    {
        // Default answers for the seven fields of document 1; "jOHN" and "smith" exercise the name
        // transforms.
        var values = new Dictionary<int, string?> { [1] = "jOHN", [2] = "smith", [3] = Age, [4] = "1990-05-15", [5] = "Male", [6] = "+4712345678", [7] = "0150" };
        // An override replaces a default, or for a number outside 1–7 adds an extra field.
        foreach (var (number, value) in overrides) values[number] = value;
        var form = new MultipartFormDataContent { { new StringContent("1"), "DocumentNumber" } };
        var i = 0;
        foreach (var (number, value) in values)
        {
            form.Add(new StringContent(number.ToString()), $"ContentFields[{i}].ContentNumber");
            // The post-increment sits in the Value name, so each ContentNumber and Value pair
            // shares one index; null is sent as an empty string.
            form.Add(new StringContent(value ?? ""), $"ContentFields[{i++}].Value");
        }
        return Host.Client().PostAsync($"/document/{Process}/submit{Ws}", form);
    }

    protected Task<HttpResponseMessage> SubmitFiles(int documentNumber, string? file = "front.jpg", string? secondary = "back.png", string content = "front")
    {
        var form = new MultipartFormDataContent { { new StringContent(documentNumber.ToString()), "DocumentNumber" } };
        // The file body is the content string, so tests can read it back from disk; the secondary
        // file is always "back".
        if (file != null) form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), "File", file);
        if (secondary != null) form.Add(new ByteArrayContent("back"u8.ToArray()), "SecondaryFile", secondary);
        return Host.Client().PostAsync($"/document/{Process}/submit{Ws}", form);
    }

    protected Task<HttpResponseMessage> Admin(string path, object? body = null) =>
        Host.Client("admin-token").PostAsJsonAsync(path, body ?? new { });

    protected Task<HttpResponseMessage> Review(string id, int documentNumber, string status, string? note = null) =>
        Admin($"/document/{id}/review", new { documentNumber, status, note });

    /// <summary>
    /// First throws when no document has that number.
    /// </summary>
    protected static string Doc(JsonNode process, int number, string property = "status") =>
        process["requestedDocuments"]!.AsArray().First(d => (int)d!["documentNumber"]! == number)![property]!.ToString();

    /// <summary>The process's change types, sorted.</summary>
    protected List<string> Changes(string id)
    {
        using var db = Host.Connect();
        // Sorted, so assertions don't depend on the order the changes were recorded in.
        return db.Query<string>("SELECT ChangeType FROM PersonalInfoChanges WHERE LinkedToId = @id", new { id }).Order().ToList();
    }

    /// <summary>
    /// Root, then folder, then stored name: where the file service puts an upload.
    /// </summary>
    protected string StoredFile(string fileUrl) => Path.Combine(Host.FilesRoot, Folder, fileUrl);

    /// <summary>Submits documents 1 and 2 and skips 3, so the process is InReview; returns its id.</summary>
    protected async Task<string> InReviewProcess()
    {
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        Assert.Equal(200, (int)(await SubmitFiles(2)).StatusCode);
        Assert.Equal(200, (int)(await Host.Client().PostAsync($"/document/{Process}/skip/3{Ws}", null)).StatusCode);
        return id;
    }
}

/// <summary>The document-process endpoints of the example host, over HTTP, on each driver.</summary>
public abstract class DocumentProcessJobsTests<THost>(THost host) : DocumentProcessTestBase<THost>(host) where THost : ExampleHost
{
    [Fact]
    public async Task SummariesListTheTranslatedTemplatesForUserOrAdmin()
    {
        // Both roles see the one template with its translated title.
        foreach (var token in new[] { "user-token", "admin-token" })
        {
            var item = (await Json(await Host.Client(token).GetAsync("/documentProcess/summaries")))["items"]!.AsArray().Single()!;
            Assert.Equal(Process, item["processType"]!.ToString());
            Assert.Equal("Identity verification", item["processTitle"]!.ToString());
        }
        // No token at all is refused with 401.
        Assert.Equal(401, (int)(await Host.Client(null).GetAsync("/documentProcess/summaries")).StatusCode);
    }

    [Fact]
    public async Task OwnSummariesGiveTheCallersStatusPerTemplate()
    {
        Reset();
        // Before any submit the caller has no status for the template, only the "Not started"
        // text.
        var before = (await Json(await Host.Client().GetAsync("/documentProcess/summaries/own" + Ws)))["items"]![0]!;
        Assert.Null(before["processStatus"]);
        Assert.Equal("Not started", before["processStatusDescription"]!.ToString());
        await SubmitFields();
        var after = (await Json(await Host.Client().GetAsync("/documentProcess/summaries/own" + Ws)))["items"]![0]!;
        Assert.Equal("PendingSubmit", after["processStatus"]!.ToString());
        // The admin token is refused on the caller's own summaries.
        Assert.Equal(403, (int)(await Host.Client("admin-token").GetAsync("/documentProcess/summaries/own" + Ws)).StatusCode);
    }

    [Fact]
    public async Task CurrentIsBlankFromTheTemplateThenTheStoredProcess()
    {
        Reset();
        // With nothing stored, the answer is a blank built from the template: no id and three
        // requested documents.
        var blank = (await Json(await Host.Client().GetAsync($"/documentProcess/{Process}/current{Ws}")))["response"]!;
        Assert.Null(blank["id"]);
        Assert.Equal("PendingSubmit", blank["status"]!.ToString());
        Assert.Equal(3, blank["requestedDocuments"]!.AsArray().Count);
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        var stored = (await Json(await Host.Client().GetAsync($"/documentProcess/{Process}/current{Ws}")))["response"]!;
        Assert.Equal(id, stored["id"]!.ToString());
        // Document 1 is InReview once its fields are in, while the process itself stays
        // PendingSubmit.
        Assert.Equal("InReview", Doc(stored, 1));
        // The user token needs a workspaceId, and a workspace it isn't in gets 403.
        Assert.Equal(400, (int)(await Host.Client().GetAsync($"/documentProcess/{Process}/current")).StatusCode);
        Assert.Equal(403, (int)(await Host.Client().GetAsync($"/documentProcess/{Process}/current?workspaceId={Guid.NewGuid()}")).StatusCode);
        Assert.Equal(200, (int)(await Host.Client("plain-token").GetAsync($"/documentProcess/{Process}/current")).StatusCode); // project without workspaces
    }

    [Fact]
    public async Task SubmitDataFieldsAppliesTransformsAndStoresNormalisedSearchText()
    {
        Reset();
        // The postal code (field 7) may be empty.
        var response = await SubmitFields((7, ""));
        Assert.Equal(200, (int)response.StatusCode);
        var process = (await Json(response))["response"]!;
        var values = process["requestedDocuments"]![0]!["content"]!["contentFields"]!.AsArray().Select(f => f!["value"]!.ToString());
        // The first name is capitalised and the last name upper-cased; the other values pass
        // unchanged.
        Assert.Equal(["John", "SMITH", Age, "1990-05-15", "Male", "+4712345678", ""], values);
        Assert.Equal("PendingSubmit", process["status"]!.ToString());
        Assert.Equal("2", process["nextDoc"]!["documentNumber"]!.ToString());
        using var db = Host.Connect();
        // SearchText is built from the transformed names, in lower case.
        Assert.Equal(("PendingSubmit", "john smith"), db.QuerySingle<(string, string)>("SELECT Status, SearchText FROM PersonalDocumentProcess"));
    }

    /// <summary>
    /// Each case overrides one field; the last one adds an eighth field.
    /// </summary>
    [Theory]
    [InlineData(3, "15", "The age must be between 18 and 120.")]
    [InlineData(4, "1890-01-01", "The birth date must lie between 1900 and 2010.")]
    [InlineData(7, "12a", "The postal code must have 4 or 5 digits.")]
    [InlineData(3, "abc", "Invalid value abc for content type Number")]
    [InlineData(4, "someday", "Invalid value someday for content type DateTime")]
    [InlineData(5, "male", "Invalid value male for content type OptionList")]
    [InlineData(6, "+4912345678", "Invalid value +4912345678 for content type PhoneNumber")]
    [InlineData(1, " ", "Value required for content type String")]
    [InlineData(3, "50", "Age does not match the birth date")]
    [InlineData(8, "x", "Content fields count does not match with template for document: 1. Expected: 7, Actual: 8")]
    public async Task SubmitDataFieldsRefusesWhatTheTemplateRules(int number, string value, string message)
    {
        Reset();
        var response = await SubmitFields((number, value));
        Assert.Equal(400, (int)response.StatusCode);
        Assert.Equal(message, (await Json(response))["message"]!.ToString());
        using var db = Host.Connect();
        // A refused submit stores no process.
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonalDocumentProcess"));
    }

    [Fact]
    public async Task SubmitDataFieldsChecksFieldNumbersAndAcceptsEachCountryPrefix()
    {
        Reset();
        var form = new MultipartFormDataContent { { new StringContent("1"), "DocumentNumber" } };
        // Numbers 2 to 8: 8 is not in the template and 1 is missing, and the number check answers
        // before any value is checked.
        for (var i = 0; i < 7; i++)
        {
            form.Add(new StringContent((i + 2).ToString()), $"ContentFields[{i}].ContentNumber");
            form.Add(new StringContent("x"), $"ContentFields[{i}].Value");
        }
        var numbers = await Host.Client().PostAsync($"/document/{Process}/submit{Ws}", form);
        Assert.Equal("Content field numbers do not match template for document: 1. Numbers not in template: [8]. Missing required numbers: [1].", (await Json(numbers))["message"]!.ToString());
        // The +46 prefix is accepted, while +49 is refused in the theory above.
        Assert.Equal(200, (int)(await SubmitFields((6, "+4670000000"))).StatusCode);
    }

    [Fact]
    public async Task SubmitFileDocumentsNeedBothFilesAnAllowedExtensionAndSizeAndReuploadOverwrites()
    {
        Reset();
        // Document 2 needs both of its files.
        Assert.Equal("File is required", (await Json(await SubmitFiles(2, file: null)))["message"]!.ToString());
        Assert.Equal("Secondary file is required", (await Json(await SubmitFiles(2, secondary: null)))["message"]!.ToString());
        var refused = await SubmitFiles(2, file: "front.exe");
        // A refused extension comes back as 500, with the file service's message after "Failed to
        // upsert file: ".
        Assert.Equal(500, (int)refused.StatusCode);
        Assert.StartsWith("Failed to upsert file: File extension '.exe' is not allowed", (await Json(refused))["message"]!.ToString());

        // Document 2 is the second entry of requestedDocuments.
        var files = (await Json(await SubmitFiles(2)))["response"]!["requestedDocuments"]![1]!["content"]!["contentFiles"]!;
        var (fileUrl, secondaryUrl) = (files["fileUrl"]!.ToString(), files["secondaryFileUrl"]!.ToString());
        Assert.Equal("back", File.ReadAllText(StoredFile(secondaryUrl)));
        // A re-upload keeps the same fileUrl and overwrites the stored content.
        var again = (await Json(await SubmitFiles(2, content: "front again")))["response"]!;
        Assert.Equal(fileUrl, again["requestedDocuments"]![1]!["content"]!["contentFiles"]!["fileUrl"]!.ToString());
        Assert.Equal("front again", File.ReadAllText(StoredFile(fileUrl)));
        Assert.Equal("InReview", Doc(again, 2));
        // One byte over 5 MB.
        var tooLarge = await SubmitFiles(2, content: new string('x', 5 * 1024 * 1024 + 1));
        Assert.Equal(400, (int)tooLarge.StatusCode);
        Assert.Equal("Failed to upsert file: the file is larger than 5 MB", (await Json(tooLarge))["message"]!.ToString());
        // A refused upload leaves the stored file as it was.
        Assert.Equal("front again", File.ReadAllText(StoredFile(fileUrl)));
        // the optional selfie needs only the one file, with its own extensions
        Assert.Equal(500, (int)(await SubmitFiles(3, file: "me.pdf", secondary: null)).StatusCode);
        // Document 3 accepts .png.
        Assert.Equal(200, (int)(await SubmitFiles(3, file: "me.png", secondary: null)).StatusCode);
    }

    [Fact]
    public async Task SkipOnlyTakesOptionalDocumentsAndTheLastOneInMakesItInReview()
    {
        Reset();
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        await SubmitFiles(2);
        var required = await Host.Client().PostAsync($"/document/{Process}/skip/2{Ws}", null);
        // Document 2 is required and cannot be skipped.
        Assert.Equal("Document 2 is required and cannot be skipped", (await Json(required))["message"]!.ToString());
        var skipped = (await Json(await Host.Client().PostAsync($"/document/{Process}/skip/3{Ws}", null)))["response"]!;
        Assert.Equal("Skipped", Doc(skipped, 3));
        // With 1 and 2 in and 3 skipped, the process moves to InReview.
        Assert.Equal("InReview", skipped["status"]!.ToString());
        // Only InReview is recorded; creating the process as PendingSubmit records nothing.
        Assert.Equal(["ProcessStatusInReview"], Changes(id));
    }

    [Fact]
    public async Task ReviewDrivesTheProcessStatusAndApprovedRefusesSubmits()
    {
        Reset();
        var id = await InReviewProcess();
        // Approving one document leaves the process InReview while another still waits.
        Assert.Equal("InReview", (await Json(await Review(id, 1, "Approved", "fine")))["response"]!["status"]!.ToString());
        var rejected = (await Json(await Review(id, 2, "Rejected", "blurry")))["response"]!;
        // Rejecting a document sends the process back to PendingSubmit, with the note kept on that
        // document.
        Assert.Equal("PendingSubmit", rejected["status"]!.ToString());
        Assert.Equal("blurry", Doc(rejected, 2, "note"));
        Assert.Equal("InReview", (await Json(await SubmitFiles(2)))["response"]!["status"]!.ToString());
        // With documents 1 and 2 approved and 3 skipped, the process is Approved.
        Assert.Equal("Approved", (await Json(await Review(id, 2, "Approved")))["response"]!["status"]!.ToString());

        // An approved process refuses further submits with 401.
        Assert.Equal(401, (int)(await SubmitFields()).StatusCode);
        // The owner may not review: 403.
        Assert.Equal(403, (int)(await Host.Client().PostAsJsonAsync($"/document/{id}/review", new { documentNumber = 1, status = "Approved" })).StatusCode);
        // Sorted: one Approved, two InReview (the first round and the resubmit), and one
        // PendingSubmit from the rejection.
        Assert.Equal(["ProcessStatusApproved", "ProcessStatusInReview", "ProcessStatusInReview", "ProcessStatusPendingSubmit"], Changes(id));
        using var db = Host.Connect();
        Assert.Equal("Approved", db.ExecuteScalar<string>("SELECT Status FROM PersonalDocumentProcess"));
    }

    [Fact]
    public async Task BlockSetsTheNoteAndRefusesSubmitSkipAndReview()
    {
        Reset();
        var id = await InReviewProcess();
        // Blocking without a note is refused.
        Assert.Equal(400, (int)(await Admin($"/documentProcess/{id}/block")).StatusCode);
        var blocked = (await Json(await Admin($"/documentProcess/{id}/block", new { blockedNote = "fraud" })))["response"]!;
        Assert.Equal(("Blocked", "fraud"), (blocked["status"]!.ToString(), blocked["blockedNote"]!.ToString()));
        // A blocked process refuses submit, skip and review alike with 401.
        Assert.Equal(401, (int)(await SubmitFiles(2)).StatusCode);
        Assert.Equal(401, (int)(await Host.Client().PostAsync($"/document/{Process}/skip/3{Ws}", null)).StatusCode);
        Assert.Equal(401, (int)(await Review(id, 1, "Approved")).StatusCode);
        Assert.Equal(404, (int)(await Admin($"/documentProcess/{Guid.NewGuid()}/block", new { blockedNote = "x" })).StatusCode);
        // The block records its own change.
        Assert.Equal(["ProcessStatusBlocked", "ProcessStatusInReview"], Changes(id));
    }

    [Fact]
    public async Task DetailGivesAnyProcessToTheAdmin()
    {
        Reset();
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        var detail = (await Json(await Host.Client("admin-token").GetAsync($"/documentProcess/{id}/detail")))["response"]!;
        // The admin detail carries the owner's account and the transformed first name.
        Assert.Equal((id, ExampleHost.UserAccount, "John"), (detail["id"]!.ToString(), detail["accountId"]!.ToString(),
            detail["requestedDocuments"]![0]!["content"]!["contentFields"]![0]!["value"]!.ToString()));
        Assert.Equal(403, (int)(await Host.Client().GetAsync($"/documentProcess/{id}/detail")).StatusCode);
        Assert.Equal(404, (int)(await Host.Client("admin-token").GetAsync($"/documentProcess/{Guid.NewGuid()}/detail")).StatusCode);
    }

    [Fact]
    public async Task ListBrowsesTheWorkspacesProcessesForTheAdmin()
    {
        Reset();
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        var list = await Json(await Host.Client("admin-token").GetAsync($"/documentProcess/{Process}/list{Ws}"));
        Assert.Equal(id, list["items"]!.AsArray().Single()!["id"]!.ToString());
        Assert.Equal(403, (int)(await Host.Client().GetAsync($"/documentProcess/{Process}/list{Ws}")).StatusCode);
        Assert.Equal(400, (int)(await Host.Client("admin-token").GetAsync($"/documentProcess/{Process}/list")).StatusCode);
    }

    [Fact]
    public async Task DeleteRemovesTheFilesAndTheProcessAndTracesIt()
    {
        Reset();
        var id = await InReviewProcess();
        var stored = Directory.GetFiles(Path.Combine(Host.FilesRoot, Folder));
        // Document 2's file and secondary file; document 3 was skipped.
        Assert.Equal(2, stored.Length);
        Assert.Equal(403, (int)(await Host.Client().DeleteAsync($"/document/{id}")).StatusCode);
        Assert.Equal(200, (int)(await Host.Client("admin-token").DeleteAsync($"/document/{id}")).StatusCode);
        Assert.All(stored, f => Assert.False(File.Exists(f)));
        using var db = Host.Connect();
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonalDocumentProcess"));
        // ProcessDeleted is recorded, and the change records outlive the deleted row.
        Assert.Equal(["ProcessDeleted", "ProcessStatusInReview"], Changes(id));
        // A second delete finds nothing.
        Assert.Equal(404, (int)(await Host.Client("admin-token").DeleteAsync($"/document/{id}")).StatusCode);
    }

    [Fact]
    public async Task ClearRemovesTheFilesBlanksTheDocumentsAndLiftsTheBlock()
    {
        Reset();
        var id = await InReviewProcess();
        await Admin($"/documentProcess/{id}/block", new { blockedNote = "fraud" });
        // The stored paths, taken before the clear.
        var stored = Directory.GetFiles(Path.Combine(Host.FilesRoot, Folder));
        var cleared = (await Json(await Admin($"/document/{id}/clear")))["response"]!;
        Assert.All(stored, f => Assert.False(File.Exists(f)));
        // Assert.All over an empty list would pass, so the count gives the check above its
        // meaning.
        Assert.Equal(2, stored.Length);
        Assert.Equal("PendingSubmit", cleared["status"]!.ToString());
        Assert.Null(cleared["blockedNote"]);
        Assert.All(cleared["requestedDocuments"]!.AsArray(), d => Assert.Equal("PendingSubmit", d!["status"]!.ToString()));
        Assert.Equal("", cleared["requestedDocuments"]![0]!["content"]!["contentFields"]![0]!["value"]!.ToString());
        using var db = Host.Connect();
        // Status, block note and search text are all blanked in the row.
        Assert.Equal(("PendingSubmit", null, ""), db.QuerySingle<(string, string?, string)>("SELECT Status, BlockedNote, SearchText FROM PersonalDocumentProcess"));
        // The clear records PendingSubmit after Blocked and InReview.
        Assert.Equal(["ProcessStatusBlocked", "ProcessStatusInReview", "ProcessStatusPendingSubmit"], Changes(id));
        // The block is lifted, so a new submit is accepted.
        Assert.Equal(200, (int)(await SubmitFields()).StatusCode);
    }

    [Fact]
    public async Task SetWorkspaceIdMovesTheProcessToAnotherWorkspace()
    {
        Reset();
        var id = (await Json(await SubmitFields()))["response"]!["id"]!.ToString();
        var other = Guid.NewGuid().ToString();
        // Calls the service directly in a DI scope, outside the HTTP pipeline.
        using (var scope = Host.Factory.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<IApiPersonalDocumentProcessService>();
            Assert.True((await service.SetWorkspaceIdAsync(id, other)).IsApiSuccess);
            Assert.Equal("NotFound", (await service.SetWorkspaceIdAsync(Guid.NewGuid().ToString(), other)).Code.ToString());
            // Commits the transaction of the keyed unit of work the service calls ran in, so the
            // separate connection below reads the new workspace.
            scope.ServiceProvider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>("ApiPersonalInfoUnitOfWork").CommitActiveTransaction();
        }
        using var db = Host.Connect();
        Assert.Equal(other, db.ExecuteScalar<string>("SELECT WorkspaceId FROM PersonalDocumentProcess WHERE Id = @id", new { id }));
        // In the old workspace the owner now gets a blank process.
        Assert.Null((await Json(await Host.Client().GetAsync($"/documentProcess/{Process}/current{Ws}")))["response"]!["id"]);
        // Moving a process to another workspace records no change.
        Assert.Empty(Changes(id));
    }
}

/// <summary>
/// The same tests, run once per driver.
/// </summary>
public class PostgreSqlDocumentProcessJobsTests(PostgreSqlHost host) : DocumentProcessJobsTests<PostgreSqlHost>(host);
public class MySqlDocumentProcessJobsTests(MySqlHost host) : DocumentProcessJobsTests<MySqlHost>(host);
