/*
 * Drives the running API over HTTP through full create, read, list, update and delete cycles for
 * organizations, locations, practitioners and practitioner roles, and also covers the import
 * endpoints and the error answers. Every call goes through Send, which asserts the expected status
 * before parsing the body, so a wrong status fails at the step that caused it. CreateAsync and
 * ListAsync are built on Send and on the shared client. All tests share one Api fixture, so the
 * database and the FHIR record server keep data across tests, and Unique names let lookups find
 * only this test's rows.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace TalriTor.API.Tests;

/// <summary>
/// Joining the "api" collection gives this class the one shared Api instance. xUnit runs classes of
/// one collection one after another, so they see each other's data but never write at the same
/// time.
/// </summary>
[Collection("api")]
public class OrganizationsAndPractitionersTests(Api api)
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own client against
    /// the same running host.
    /// </summary>
    private readonly HttpClient _client = api.CreateClient();

    /// <summary>
    /// Appends a GUID in format N, which is 32 hex digits with no hyphens. Because the database is
    /// shared, exact-name checks such as Single in the sync test depend on this suffix to avoid
    /// matching rows from earlier tests or runs.
    /// </summary>
    private static string Unique(string name) => $"{name} {Guid.NewGuid():N}";

    /// <summary>
    /// Fails the test unless the status equals expected, then returns the parsed body.
    /// </summary>
    private async Task<JsonElement> Send(HttpMethod method, string path, object? body, HttpStatusCode expected)
    {
        // A null body leaves Content null, so GET and DELETE requests go out with no body and no
        // Content-Type header.
        var response = await _client.SendAsync(new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) });
        Assert.Equal(expected, response.StatusCode);
        // A Content-Length of 0 gives default(JsonElement), whose ValueKind is Undefined, instead
        // of a JSON parse error. When no length is known, ContentLength is null, the comparison is
        // false and the body is parsed.
        return response.Content.Headers.ContentLength == 0 ? default : await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// GetProperty throws if the answer has no "id". The ! assumes the id is not JSON null.
    /// </summary>
    private async Task<string> CreateAsync(string path, object body, HttpStatusCode expected) =>
        (await Send(HttpMethod.Post, path, body, expected)).GetProperty("id").GetString()!;

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status, so a failing list endpoint stops the test
    /// here rather than in the Contains check.
    /// </summary>
    private async Task<JsonElement[]> ListAsync(string path) =>
        (await _client.GetFromJsonAsync<JsonElement[]>(path))!;

    [Fact]
    public async Task Organizations_are_created_read_listed_updated_and_deleted()
    {
        var name = Unique("General Hospital");
        // An organization create answers 200, while location and practitioner creates answer 201,
        // so each test passes its own expected status.
        var id = await CreateAsync("/api/Organizations", new { name, identifier = "1234567893", line = "1 Main St", city = "Springfield", state = "IL", postalCode = "62701", value = "555-0101" }, HttpStatusCode.OK);

        Assert.Equal("1 Main St", (await Send(HttpMethod.Get, $"/api/Organizations/{id}", null, HttpStatusCode.OK)).GetProperty("line").GetString());
        Assert.Contains(await ListAsync("/api/Organizations"), o => o.GetProperty("name").GetString() == name);
        // Only name and city are sent. Only city is checked, so the test does not pin down whether
        // omitted fields such as line are kept or cleared.
        var updated = await Send(HttpMethod.Put, $"/api/Organizations/{id}", new { name = name + " North", city = "Shelbyville" }, HttpStatusCode.OK);
        Assert.Equal("Shelbyville", updated.GetProperty("city").GetString());
        await Send(HttpMethod.Delete, $"/api/Organizations/{id}", null, HttpStatusCode.NoContent);
        // A GET answering 404 after the 204 delete is how each lifecycle test confirms the row is
        // gone.
        await Send(HttpMethod.Get, $"/api/Organizations/{id}", null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Locations_are_created_read_listed_updated_and_deleted()
    {
        var name = Unique("Ward A");
        // Locations take identifierSystem, identifierValue and telecomValue, where organizations
        // take identifier and value.
        var id = await CreateAsync("/api/Locations", new { name, identifierSystem = "urn:loc", identifierValue = "L-1", city = "Springfield", postalCode = "62701", telecomValue = "555-0100" }, HttpStatusCode.Created);

        Assert.Equal("L-1", (await Send(HttpMethod.Get, $"/api/Locations/{id}", null, HttpStatusCode.OK)).GetProperty("identifierValue").GetString());
        Assert.Contains(await ListAsync("/api/Locations"), l => l.GetProperty("name").GetString() == name);
        var updated = await Send(HttpMethod.Put, $"/api/Locations/{id}", new { name, state = "IL", city = "Springfield" }, HttpStatusCode.OK);
        Assert.Equal("IL", updated.GetProperty("state").GetString());
        await Send(HttpMethod.Delete, $"/api/Locations/{id}", null, HttpStatusCode.NoContent);
        await Send(HttpMethod.Get, $"/api/Locations/{id}", null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Practitioners_are_created_read_listed_updated_and_deleted()
    {
        var lastName = Unique("Lovelace");
        var id = await CreateAsync("/api/Practitioners", new { firstName = "Ada", lastName, license = "MD-42", qualifications = new[] { "MD", "PhD" }, status = "active", phone = "555-0102", notifyCdsAlert = true }, HttpStatusCode.Created);

        var read = await Send(HttpMethod.Get, $"/api/Practitioners/{id}", null, HttpStatusCode.OK);
        // The four values are compared as one tuple, so a failure shows all of them. The 2 is the
        // length of the qualifications array sent at create.
        Assert.Equal(("Ada", "555-0102", 2, true), (read.GetProperty("firstName").GetString(), read.GetProperty("phone").GetString(), read.GetProperty("qualifications").GetArrayLength(), read.GetProperty("notifyCdsAlert").GetBoolean()));
        Assert.Contains(await ListAsync("/api/Practitioners"), p => p.GetProperty("lastName").GetString() == lastName);
        // A practitioner update answers 204 with no body, unlike organization and location
        // updates, so the new status is checked with a fresh GET.
        await Send(HttpMethod.Put, $"/api/Practitioners/{id}", new { firstName = "Ada", lastName, status = "inactive" }, HttpStatusCode.NoContent);
        Assert.Equal("inactive", (await Send(HttpMethod.Get, $"/api/Practitioners/{id}", null, HttpStatusCode.OK)).GetProperty("status").GetString());
        await Send(HttpMethod.Delete, $"/api/Practitioners/{id}", null, HttpStatusCode.NoContent);
        await Send(HttpMethod.Get, $"/api/Practitioners/{id}", null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Practitioner_roles_are_created_on_the_record_server_then_read_listed_updated_and_deleted()
    {
        // A role refers to a practitioner, an organization and a location, so all three are
        // created first.
        var practitionerId = await CreateAsync("/api/Practitioners", new { firstName = "Ada", lastName = Unique("King") }, HttpStatusCode.Created);
        var organizationId = await CreateAsync("/api/Organizations", new { name = Unique("Clinic") }, HttpStatusCode.OK);
        var locationId = await CreateAsync("/api/Locations", new { name = Unique("Room") }, HttpStatusCode.Created);
        // A role create answers 200, not 201.
        var id = await CreateAsync("/api/PractitionerRoles", new { practitionerId, organizationId, locationId, roleCode = "doctor", roleDisplay = "Doctor", periodStart = "2024-01-01", periodEnd = "2025-01-01" }, HttpStatusCode.OK);

        // Reads the role straight from the FHIR server by the same id. This shows the API stored
        // it there and turned practitionerId into the reference "Practitioner/{id}".
        var onServer = await api.StandIn.CreateFhirClient().GetFromJsonAsync<JsonElement>($"PractitionerRole/{id}");
        Assert.Equal($"Practitioner/{practitionerId}", onServer.GetProperty("practitioner").GetProperty("reference").GetString());
        Assert.Equal("doctor", (await Send(HttpMethod.Get, $"/api/PractitionerRoles/{id}", null, HttpStatusCode.OK)).GetProperty("roleCode").GetString());
        Assert.Contains(await ListAsync("/api/PractitionerRoles"), r => r.GetProperty("id").GetString() == id);
        // The update omits practitionerId, yet the answer must still hold the original one.
        var updated = await Send(HttpMethod.Put, $"/api/PractitionerRoles/{id}", new { roleCode = "nurse", periodStart = "2024-01-01", periodEnd = "2026-01-01" }, HttpStatusCode.OK);
        Assert.Equal(("nurse", practitionerId), (updated.GetProperty("roleCode").GetString(), updated.GetProperty("practitionerId").GetString()));
        await Send(HttpMethod.Delete, $"/api/PractitionerRoles/{id}", null, HttpStatusCode.NoContent);
        await Send(HttpMethod.Get, $"/api/PractitionerRoles/{id}", null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Organization_sync_imports_the_record_servers_organizations_even_without_identifier_phone_or_address()
    {
        // full carries an identifier, a phone and an address, while bare has only a name. The test
        // checks that import does not skip resources missing those fields.
        var (full, bare) = (Unique("Stand-in Clinic"), Unique("Bare Org"));
        var fhir = api.StandIn.CreateFhirClient();
        // These posts go straight to the FHIR server, and their answers are not checked.
        await fhir.PostAsJsonAsync("Organization", new { resourceType = "Organization", name = full, identifier = new[] { new { system = "http://hl7.org/fhir/sid/us-npi", value = "1111111111" } }, telecom = new[] { new { system = "phone", value = "555-0199" } }, address = new[] { new { line = new[] { "9 Elm" }, city = "Shelbyville" } } });
        await fhir.PostAsJsonAsync("Organization", new { resourceType = "Organization", name = bare });

        var result = await Send(HttpMethod.Post, "/api/Organizations/sync-from-medplum", null, HttpStatusCode.OK);
        // A second sync follows the first. The Single lookup below then shows the rerun added no
        // duplicate of the earlier import.
        await Send(HttpMethod.Post, "/api/Organizations/sync-from-medplum", null, HttpStatusCode.OK);

        // The count is checked with >= 2 because the shared FHIR server may hold other
        // organizations that the same sync also counts.
        Assert.True(result.GetProperty("imported").GetInt32() >= 2);
        var organizations = await ListAsync("/api/Organizations");
        var imported = organizations.Single(o => o.GetProperty("name").GetString() == full);
        // The identifier value, the phone telecom value and the first address line land in
        // identifier, value and line.
        Assert.Equal(("1111111111", "555-0199", "9 Elm"), (imported.GetProperty("identifier").GetString(), imported.GetProperty("value").GetString(), imported.GetProperty("line").GetString()));
        // A missing identifier is stored as an empty string.
        Assert.Contains(organizations, o => o.GetProperty("name").GetString() == bare && o.GetProperty("identifier").GetString() == "");
    }

    [Fact]
    public async Task Practitioner_pull_imports_the_record_servers_practitioners_even_without_identifier_or_address()
    {
        var (full, bare) = (Unique("House"), Unique("Bare"));
        var fhir = api.StandIn.CreateFhirClient();
        await fhir.PostAsJsonAsync("Practitioner", new { resourceType = "Practitioner", name = new[] { new { family = full, given = new[] { "Gregory" } } }, address = new[] { new { city = "Princeton", state = "NJ" } } });
        // This practitioner has a family name only, with no given name, identifier or address.
        await fhir.PostAsJsonAsync("Practitioner", new { resourceType = "Practitioner", name = new[] { new { family = bare } } });

        // Practitioner pull uses the sync/pull route, while organizations use a sync-from route.
        var result = await Send(HttpMethod.Post, "/api/Practitioners/sync/pull-from-medplum", null, HttpStatusCode.OK);

        Assert.True(result.GetProperty("imported").GetInt32() >= 2);
        var practitioners = await ListAsync("/api/Practitioners");
        Assert.Contains(practitioners, p => p.GetProperty("lastName").GetString() == full && p.GetProperty("firstName").GetString() == "Gregory");
        // Only the presence of the record-server id property is checked, not its value.
        Assert.Contains(practitioners, p => p.GetProperty("lastName").GetString() == bare && p.TryGetProperty("medplumId", out _));
    }

    [Theory]
    [InlineData("Organizations")]
    [InlineData("Locations")]
    [InlineData("Practitioners")]
    [InlineData("PractitionerRoles")]
    public async Task An_unknown_id_answers_404(string resource)
    {
        // The fresh GUID matches no row. Each route is tried with GET, PUT and DELETE.
        var path = $"/api/{resource}/{Guid.NewGuid()}";
        await Send(HttpMethod.Get, path, null, HttpStatusCode.NotFound);
        // The PUT body is an empty object, so the lookup must answer 404 before any body
        // validation can answer otherwise.
        await Send(HttpMethod.Put, path, new { }, HttpStatusCode.NotFound);
        await Send(HttpMethod.Delete, path, null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task When_the_record_server_cannot_be_reached_a_role_create_answers_502_and_the_pulls_import_nothing()
    {
        // Builds a second host from the shared factory, with the named HttpClient used for the
        // record server pointed at an unreachable base address. The using statement disposes that
        // host and leaves the shared one untouched.
        using var unreachable = api.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            s.AddHttpClient("Medplum", c => c.BaseAddress = new Uri("http://127.0.0.1:1/fhir/R4/"))));
        // The default client of the shared fixture keeps its own host, so it is not used here.
        var client = unreachable.CreateClient();

        // The body carries only roleCode.
        var create = await client.PostAsJsonAsync("/api/PractitionerRoles", new { roleCode = "doctor" });
        Assert.Equal(HttpStatusCode.BadGateway, create.StatusCode);
        Assert.Equal("Medplum create failed", (await create.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
        // The pull status is not checked here, only that the body reports imported as 0.
        foreach (var pull in new[] { "/api/Organizations/sync-from-medplum", "/api/Practitioners/sync/pull-from-medplum" })
            Assert.Equal(0, (await (await client.PostAsync(pull, null)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("imported").GetInt32());
    }
}
