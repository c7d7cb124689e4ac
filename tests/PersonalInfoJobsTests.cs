/*
 * Runs the module's endpoints end to end over HTTP, then checks the stored rows directly with
 * Dapper on the same database. Each derived class binds the suite to one driver through its class
 * fixture, so every test of a class shares one host and one database. Tests therefore clear
 * user-token's info themselves through ResetUserInfo or FreshUserInfo before relying on it. Send
 * performs a request with a chosen token and parses any body, Ok also asserts 200 and unwraps the
 * payload, and Changes reads the change log rows written for an info record.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Dapper;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>
/// Personal info, addresses and phones, run over HTTP against the example host with
/// bearer tokens, on each driver. user-token (workspace project) holds U, admin-token holds D,
/// plain-token's project needs no workspace. Each test starts from no info for user-token.
/// </summary>
public abstract class PersonalInfoJobsTests(ExampleHost host)
{
    /// <summary>
    /// Appended to the URLs that act in the example workspace.
    /// </summary>
    private const string Ws = "?workspaceId=" + ExampleHost.Workspace;

    [Fact]
    public async Task CountriesAreTheConfiguredOnesWithTranslatedNames()
    {
        var (status, body) = await Send(HttpMethod.Get, "/countries" + Ws);
        Assert.Equal(200, status);
        var countries = body.GetProperty("response").GetProperty("countries").EnumerateArray().ToList();
        // Countries arrive in the configured order NO, SE, and countryName is the translated
        // display name beside the stored countryNameValue.
        Assert.Equal(["NO", "SE"], countries.Select(c => S(c, "countryNameValue")));
        Assert.Equal(["Norway", "Sweden"], countries.Select(c => S(c, "countryName")));
        Assert.Equal("+47", S(countries[0], "phonePrefix"));
        var states = countries[0].GetProperty("states").EnumerateArray().ToList();
        Assert.Equal(["Oslo", "Vestland"], states.Select(s => S(s, "stateNameValue")));
        // states[1] is Vestland, whose first city is Bergen.
        Assert.Equal("Bergen", S(states[1].GetProperty("cities")[0], "cityNameValue"));
        var stockholm = countries[1].GetProperty("states")[0];
        // For Stockholm the display name and the stored value differ, so both fields are checked
        // separately.
        Assert.Equal(("Stockholm County", "Stockholm"), (S(stockholm, "stateName"), S(stockholm, "stateNameValue")));
    }

    [Fact]
    public async Task InfoIsCreatedOnFirstPostThenRenamedAndEachWriteIsTraced()
    {
        await ResetUserInfo();
        // After the reset the user has no info, so GET answers 404.
        Assert.Equal(404, (await Send(HttpMethod.Get, "/info" + Ws)).Status);

        var created = await Ok(HttpMethod.Post, "/info" + Ws, new { firstName = "Kari", lastName = "Nordmann" });
        var id = S(created, "id");
        Assert.Equal((ExampleHost.UserAccount, ExampleHost.Workspace, "Kari", "Nordmann"),
            (S(created, "accountId"), S(created, "workspaceId"), S(created, "firstName"), S(created, "lastName")));
        // Both lengths are non-negative, so a zero sum means the new record has no addresses and
        // no phones.
        Assert.Equal(0, created.GetProperty("addresses").GetArrayLength() + created.GetProperty("phones").GetArrayLength());

        // A second POST for the same account updates the existing record instead of adding one, so
        // the id stays the same.
        var updated = await Ok(HttpMethod.Post, "/info" + Ws, new { firstName = "Ola", lastName = "Hansen" });
        Assert.Equal(id, S(updated, "id"));
        var got = await Ok(HttpMethod.Get, "/info" + Ws);
        Assert.Equal((id, "Ola", "Hansen"), (S(got, "id"), S(got, "firstName"), S(got, "lastName")));

        using var db = host.Connect();
        // CONCAT exists on both PostgreSQL and MariaDB, so one query checks the stored names on
        // either driver.
        Assert.Equal("Ola Hansen", db.QuerySingle<string>(
            "SELECT CONCAT(FirstName, ' ', LastName) FROM PersonalInfo WHERE AccountId = @A", new { A = ExampleHost.UserAccount }));
        // Order sorts the change types alphabetically, so the check does not depend on the order
        // the rows come back in.
        Assert.Equal(["InfoCreated", "InfoUpdated"], Changes(id).Order());

        // plain-token's project needs no workspace: the info is stored without one
        var plain = await Ok(HttpMethod.Post, "/info", new { firstName = "Per", lastName = "Plain" }, "plain-token");
        // The property is present but JSON null, so its ValueKind is checked instead of reading it
        // as a string.
        Assert.Equal(JsonValueKind.Null, plain.GetProperty("workspaceId").ValueKind);
        Assert.Equal(S(plain, "id"), S(await Ok(HttpMethod.Get, "/info", token: "plain-token"), "id"));
    }

    [Fact]
    public async Task AddressesAreAddedListedNewestFirstUpdatedMadeDefaultAndDeleted()
    {
        var infoId = await FreshUserInfo();
        var oslo = await Ok(HttpMethod.Post, "/info/address" + Ws, Address("NO", "Oslo", "Oslo"));
        var bergen = await Ok(HttpMethod.Post, "/info/address" + Ws, Address("NO", "Vestland", "Bergen"));
        var stockholm = await Ok(HttpMethod.Post, "/info/address" + Ws, Address("SE", "Stockholm", "Stockholm"));
        var (osloId, bergenId, stockholmId) = (S(oslo, "id"), S(bergen, "id"), S(stockholm, "id"));
        // The first address added becomes the default and later ones do not; each is linked to the
        // info created by FreshUserInfo.
        Assert.Equal((true, false, infoId), (oslo.GetProperty("isDefault").GetBoolean(), bergen.GetProperty("isDefault").GetBoolean(), S(bergen, "personalInfoId")));
        // Listed newest first: the three posts come back as Stockholm, Bergen, Oslo.
        Assert.Equal([stockholmId, bergenId, osloId], Ids(await Ok(HttpMethod.Get, "/addresses" + Ws)));

        using var db = host.Connect();
        Assert.Equal(("Kari Nordmann", "Vestland", "Bergen"), db.QuerySingle<(string, string, string)>(
            "SELECT FullName, State, City FROM PersonalAddress WHERE Id = @Id", new { Id = bergenId }));

        // Patching the default address changes its fields but keeps isDefault true.
        var patched = await Ok(HttpMethod.Patch, $"/address/{osloId}" + Ws, Address("NO", "Vestland", "Bergen", "Bryggen 2"));
        Assert.Equal(("Bryggen 2", "NO", "Vestland", true), (S(patched, "address"), S(patched, "country"), S(patched, "state"), patched.GetProperty("isDefault").GetBoolean()));
        Assert.Equal(("Bryggen 2", "Vestland", "Bergen"), db.QuerySingle<(string, string, string)>(
            "SELECT Address, State, City FROM PersonalAddress WHERE Id = @Id", new { Id = osloId }));

        await Ok(HttpMethod.Patch, $"/address/{bergenId}/setDefault" + Ws);
        var listed = (await Ok(HttpMethod.Get, "/addresses" + Ws)).EnumerateArray();
        Assert.Equal([bergenId], listed.Where(a => a.GetProperty("isDefault").GetBoolean()).Select(a => S(a, "id")));
        // The database must hold exactly one default address for the info, matching the single
        // default in the listing.
        Assert.Equal([bergenId], db.Query<string>("SELECT Id FROM PersonalAddress WHERE PersonalInfoId = @P AND IsDefault = @T", new { P = infoId, T = true }));

        // Deleting the former default leaves the other two in newest-first order.
        await Ok(HttpMethod.Delete, $"/address/{osloId}" + Ws);
        Assert.Equal([stockholmId, bergenId], Ids(await Ok(HttpMethod.Get, "/addresses" + Ws)));
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonalAddress WHERE Id = @Id", new { Id = osloId }));
    }

    [Fact]
    public async Task PhonesAreAddedListedNewestFirstUpdatedMadeDefaultAndDeleted()
    {
        var infoId = await FreshUserInfo();
        var first = await Ok(HttpMethod.Post, "/info/phone" + Ws, new { phoneNumber = "+4712345678" });
        var second = await Ok(HttpMethod.Post, "/info/phone" + Ws, new { phoneNumber = "+4687654321" });
        var third = await Ok(HttpMethod.Post, "/info/phone" + Ws, new { phoneNumber = "+4755555555" });
        var (firstId, secondId, thirdId) = (S(first, "id"), S(second, "id"), S(third, "id"));
        // As with addresses, only the first phone becomes default.
        Assert.Equal((true, false, infoId), (first.GetProperty("isDefault").GetBoolean(), second.GetProperty("isDefault").GetBoolean(), S(second, "personalInfoId")));
        Assert.Equal([thirdId, secondId, firstId], Ids(await Ok(HttpMethod.Get, "/phones" + Ws)));

        // Updating the number keeps the phone default.
        var patched = await Ok(HttpMethod.Patch, $"/phone/{firstId}" + Ws, new { phoneNumber = "+4799999999" });
        Assert.Equal(("+4799999999", true), (S(patched, "phoneNumber"), patched.GetProperty("isDefault").GetBoolean()));
        using var db = host.Connect();
        Assert.Equal("+4799999999", db.QuerySingle<string>("SELECT PhoneNumber FROM PersonalPhone WHERE Id = @Id", new { Id = firstId }));

        await Ok(HttpMethod.Patch, $"/phone/{secondId}/setDefault" + Ws);
        var listed = (await Ok(HttpMethod.Get, "/phones" + Ws)).EnumerateArray();
        Assert.Equal([secondId], listed.Where(p => p.GetProperty("isDefault").GetBoolean()).Select(p => S(p, "id")));
        // After setDefault only one phone row of the info is default.
        Assert.Equal([secondId], db.Query<string>("SELECT Id FROM PersonalPhone WHERE PersonalInfoId = @P AND IsDefault = @T", new { P = infoId, T = true }));

        await Ok(HttpMethod.Delete, $"/phone/{firstId}" + Ws);
        Assert.Equal([thirdId, secondId], Ids(await Ok(HttpMethod.Get, "/phones" + Ws)));
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonalPhone WHERE Id = @Id", new { Id = firstId }));
    }

    [Fact]
    public async Task DeletingInfoNeedsTheDeletePermissionAndRemovesAddressesPhonesAndInfo()
    {
        var infoId = await FreshUserInfo();
        var address = await Ok(HttpMethod.Post, "/info/address" + Ws, Address("NO", "Oslo", "Oslo"));
        var phone = await Ok(HttpMethod.Post, "/info/phone" + Ws, new { phoneNumber = "+4712345678" });
        var info = await Ok(HttpMethod.Get, "/info" + Ws);
        // GET /info embeds the added address and phone in its addresses and phones arrays.
        Assert.Equal([S(address, "id"), S(phone, "id")], [.. Ids(info.GetProperty("addresses")), .. Ids(info.GetProperty("phones"))]);

        // user-token lacks the delete permission and gets 403; admin-token then deletes.
        Assert.Equal(403, (await Send(HttpMethod.Delete, $"/info/{infoId}")).Status);
        await Ok(HttpMethod.Delete, $"/info/{infoId}", token: "admin-token");

        Assert.Equal(404, (await Send(HttpMethod.Get, "/info" + Ws)).Status);
        using var db = host.Connect();
        // The three counts are summed in one query, so zero means the info row and every address
        // and phone row linked to it are gone.
        Assert.Equal(0, db.ExecuteScalar<int>(
            "SELECT (SELECT COUNT(*) FROM PersonalInfo WHERE Id = @P) + (SELECT COUNT(*) FROM PersonalAddress WHERE PersonalInfoId = @P) + (SELECT COUNT(*) FROM PersonalPhone WHERE PersonalInfoId = @P)",
            new { P = infoId }));
        // The info was new, so its Info-typed change log holds only its creation and deletion;
        // adding the address and the phone left no such entry for this id.
        Assert.Equal(["InfoCreated", "InfoDeleted"], Changes(infoId).Order());
    }

    [Fact]
    public async Task RequestsWithoutTokenWorkspaceLinkOrRequiredFieldsOrWithAForeignCityAreRefused()
    {
        // Each refusal has its own status: 401 with no token, 400 when user-token's project gets
        // no workspace, 403 for a workspace the user is not linked to, and 400 for a missing
        // lastName or a null phone number.
        Assert.Equal(401, (await Send(HttpMethod.Get, "/info" + Ws, token: null)).Status);
        Assert.Equal(400, (await Send(HttpMethod.Get, "/addresses")).Status);
        Assert.Equal(403, (await Send(HttpMethod.Get, "/phones?workspaceId=44444444-4444-4444-4444-444444444444")).Status);
        Assert.Equal(400, (await Send(HttpMethod.Post, "/info" + Ws, new { firstName = "Kari" })).Status);
        Assert.Equal(400, (await Send(HttpMethod.Post, "/info/phone" + Ws, new { phoneNumber = (string?)null })).Status);

        // Bergen is not a city of the state Oslo: the service answers its own code
        var (status, body) = await Send(HttpMethod.Post, "/info/address" + Ws, Address("NO", "Oslo", "Bergen"));
        // The service's error comes back with status 500, and the body carries its code and
        // message.
        Assert.Equal((500, "InternalServerError", "Invalid country, state or city for workspace"), (status, S(body, "code"), S(body, "message")));
    }

    /// <summary>
    /// Builds an address body in which only country, state, city and, optionally, street vary.
    /// </summary>
    private static object Address(string country, string state, string city, string street = "Gate 1") =>
        new { address = street, fullName = "Kari Nordmann", country, state, city, postalCode = "0150" };

    /// <summary>
    /// Reads a string property and throws if it is missing.
    /// </summary>
    private static string S(JsonElement e, string name) => e.GetProperty(name).GetString()!;

    private static List<string> Ids(JsonElement items) => items.EnumerateArray().Select(i => S(i, "id")).ToList();

    private List<string> Changes(string infoId)
    {
        using var db = host.Connect();
        return db.Query<string>("SELECT ChangeType FROM PersonalInfoChanges WHERE LinkedToId = @Id AND LinkedType = 'Info'", new { Id = infoId }).ToList();
    }

    private async Task<(int Status, JsonElement Body)> Send(HttpMethod method, string url, object? body = null, string? token = "user-token")
    {
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        // A new client is made for each request so each call can carry its own token.
        using var response = await host.Client(token).SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body yields a default element; Clone copies the root out of the parsed document
        // so it stays usable after this method returns.
        return ((int)response.StatusCode, text.Length > 0 ? JsonDocument.Parse(text).RootElement.Clone() : default);
    }

    /// <summary>Sends, expects 200, and gives the response (or the items of a list).</summary>
    private async Task<JsonElement> Ok(HttpMethod method, string url, object? body = null, string? token = "user-token")
    {
        var (status, json) = await Send(method, url, body, token);
        Assert.True(status == 200, $"{method} {url}: {status} {json}");
        // List responses are unwrapped to their items array and single responses to their response
        // object; a body with neither is returned whole. For example, GET /addresses yields the
        // array that Ids reads.
        return json.TryGetProperty("items", out var items) ? items : json.TryGetProperty("response", out var r) ? r : json;
    }

    private async Task ResetUserInfo()
    {
        var (status, body) = await Send(HttpMethod.Get, "/info" + Ws);
        // Only admin-token may delete, and the reset is skipped when GET answers anything but 200.
        if (status == 200) await Ok(HttpMethod.Delete, "/info/" + S(body.GetProperty("response"), "id"), token: "admin-token");
    }

    private async Task<string> FreshUserInfo()
    {
        await ResetUserInfo();
        // Resets first, then creates the info Kari Nordmann and returns its id for the test to
        // link rows against.
        return S(await Ok(HttpMethod.Post, "/info" + Ws, new { firstName = "Kari", lastName = "Nordmann" }), "id");
    }
}

/// <summary>
/// One concrete class per driver; xUnit shares the fixture's host across all tests of that class
/// and disposes it after them, which drops the database.
/// </summary>
public class PostgreSqlPersonalInfoJobsTests(PostgreSqlHost host) : PersonalInfoJobsTests(host), IClassFixture<PostgreSqlHost>;
public class MySqlPersonalInfoJobsTests(MySqlHost host) : PersonalInfoJobsTests(host), IClassFixture<MySqlHost>;
