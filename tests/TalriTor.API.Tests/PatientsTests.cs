/*
 * Tests patients end to end: create and read, organization scoping, updates and deletes that reach
 * the FHIR record server, push and pull between the two stores, the chart built from FHIR
 * resources, the resource browser, and token renewal. Client builds a caller with a dev JWT
 * holding a role and an optional org_id, so a test can act as a superuser or as a clinician of
 * another organization. PushedPatient creates a patient locally and then pushes it, giving both
 * ids. OnStandIn and _fhir write and read the FHIR server directly, bypassing the API.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using TalriTor.API.Services;

namespace TalriTor.API.Tests;

/// <summary>Patients (PatientsController) and the record-server browser (MedplumResourcesController), the stand-in as record server.</summary>
[Collection("api")]
public class PatientsTests(Api api)
{
    /// <summary>
    /// Seeds resources on the FHIR server and checks what the API wrote there, without going
    /// through the API.
    /// </summary>
    private readonly HttpClient _fhir = api.StandIn.CreateFhirClient();

    // The app's own JWT with a role and organization.
    private HttpClient Client(string role = "superuser", string? orgId = null)
    {
        // The role defaults to superuser. Other roles see the patient list scoped by org_id.
        var claims = new Dictionary<string, object> { ["role"] = role };
        // With no org_id, a non-superuser is refused the patient list with 403, as a test below
        // checks.
        if (orgId is not null) claims["org_id"] = orgId;
        // Each call makes a fresh client, so a token set for one role does not carry over to
        // another caller.
        return api.CreateClient().WithToken(Auth.DevToken(claims: claims));
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response) => await response.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// The status is not checked here. A failed create shows up at the caller as a missing "id"
    /// property.
    /// </summary>
    private async Task<JsonElement> CreatePatient(string family) =>
        await Json(await Client().PostAsJsonAsync("/api/Patients", new { givenName = "Ana", familyName = family, gender = "female", birthDate = "1980-04-12", city = "Lisbon" }));

    // Creates the patient here and pushes it; returns (local id, record-server id).
    private async Task<(string Id, string MedplumId)> PushedPatient(string family)
    {
        var id = (await CreatePatient(family)).GetProperty("id").GetString()!;
        // The push answer holds the id the record server gave the patient.
        var pushed = await Json(await Client().PostAsync($"/api/Patients/{id}/push-to-medplum", null));
        return (id, pushed.GetProperty("medplumId").GetString()!);
    }

    private async Task<string> OnStandIn(string type, object resource) =>
        (await Json(await _fhir.PostAsJsonAsync(type, resource))).GetProperty("id").GetString()!;

    [Fact]
    public async Task Creates_a_patient_and_reads_it_back()
    {
        var response = await Client().PostAsJsonAsync("/api/Patients", new { givenName = "Ana", familyName = "Created", gender = "female", birthDate = "1980-04-12" });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var id = (await Json(response)).GetProperty("id").GetString();
        Assert.Equal("Created", (await Json(await Client().GetAsync($"/api/Patients/{id}"))).GetProperty("familyName").GetString());
        // A newly created patient comes back with isDelete false.
        Assert.False((await Json(await Client().GetAsync($"/api/Patients/{id}"))).GetProperty("isDelete").GetBoolean());
        Assert.Equal(HttpStatusCode.NotFound, (await Client().GetAsync($"/api/Patients/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Lists_every_patient_to_a_superuser_and_only_the_organizations_own_to_others()
    {
        // A GUID as the family name lets a plain string search of the raw list answer match only
        // this patient.
        var family = Guid.NewGuid().ToString();
        await CreatePatient(family);

        Assert.Contains(family, await Client().GetStringAsync("/api/Patients"));
        // A clinician of a random organization sees none of it, because the patient was created
        // with a superuser token that has no org_id.
        Assert.DoesNotContain(family, await Client("clinician", Guid.NewGuid().ToString()).GetStringAsync("/api/Patients"));
        Assert.Equal(HttpStatusCode.Forbidden, (await Client("clinician").GetAsync("/api/Patients")).StatusCode);
    }

    [Fact]
    public async Task Updates_a_patient_here_and_on_the_record_server()
    {
        var (id, medplumId) = await PushedPatient("Before");

        var response = await Client().PutAsJsonAsync($"/api/Patients/{id}", new { familyName = "After", birthDate = "1980-04-12" });

        Assert.Equal("After", (await Json(response)).GetProperty("familyName").GetString());
        // Reads the record server's copy by its id to confirm the update was forwarded there.
        Assert.Contains("After", await _fhir.GetStringAsync($"Patient/{medplumId}"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client().PutAsJsonAsync($"/api/Patients/{Guid.NewGuid()}", new { familyName = "X" })).StatusCode);
    }

    [Fact]
    public async Task Deletes_a_patient_here_and_on_the_record_server()
    {
        var (id, medplumId) = await PushedPatient("Deleted");

        Assert.Equal(HttpStatusCode.NoContent, (await Client().DeleteAsync($"/api/Patients/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client().GetAsync($"/api/Patients/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _fhir.GetAsync($"Patient/{medplumId}")).StatusCode);
        // A second delete of the same id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Client().DeleteAsync($"/api/Patients/{id}")).StatusCode);
    }

    // The user's own token goes first, and the record server refuses it: the push retries with the server's token.
    [Fact]
    public async Task Pushes_a_patient_to_the_record_server_and_keeps_it_from_other_organizations()
    {
        var family = Guid.NewGuid().ToString();
        var (id, medplumId) = await PushedPatient(family);

        Assert.Contains(family, await _fhir.GetStringAsync($"Patient/{medplumId}"));
        Assert.Equal(medplumId, (await Json(await Client().GetAsync($"/api/Patients/{id}"))).GetProperty("medplumId").GetString());
        var stranger = Client("clinician", Guid.NewGuid().ToString());
        // Push, read, update and delete by a clinician of another organization each answer 404,
        // the same as for an id that does not exist.
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.PostAsync($"/api/Patients/{id}/push-to-medplum", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.GetAsync($"/api/Patients/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.PutAsJsonAsync($"/api/Patients/{id}", new { familyName = "X" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.DeleteAsync($"/api/Patients/{id}")).StatusCode);
    }

    [Fact]
    public async Task Pulls_the_record_servers_patients_in_once_and_updates_them()
    {
        var family = Guid.NewGuid().ToString();
        var medplumId = await OnStandIn("Patient", new { resourceType = "Patient", name = new[] { new { family, given = new[] { "Pulled" } } }, gender = "male", birthDate = "1975-01-02" });

        var pulled = await Json(await Client().PostAsync("/api/Patients/sync/pull-from-medplum", null));
        // Changes the given name on the FHIR server between the two pulls, so the second pull must
        // count at least one update.
        await _fhir.PutAsJsonAsync($"Patient/{medplumId}", new { resourceType = "Patient", id = medplumId, name = new[] { new { family, given = new[] { "Renamed" } } }, gender = "male", birthDate = "1975-01-02" });
        var again = await Json(await Client().PostAsync("/api/Patients/sync/pull-from-medplum", null));

        Assert.True(pulled.GetProperty("imported").GetInt32() >= 1);
        Assert.True(again.GetProperty("updated").GetInt32() >= 1);
        var held = (await Json(await Client().GetAsync("/api/Patients"))).EnumerateArray().Where(p => p.GetProperty("familyName").GetString() == family).ToList();
        // Single shows that the two pulls left exactly one local row with this family name, and
        // that row holds the new given name.
        Assert.Equal("Renamed", Assert.Single(held).GetProperty("givenName").GetString());
    }

    [Fact]
    public async Task Charts_a_patient_from_its_records_on_the_record_server()
    {
        var (id, medplumId) = await PushedPatient("Charted");
        // Each seeded resource points at the pushed patient through this reference.
        // AllergyIntolerance takes it as patient, the others as subject.
        var subject = new { reference = $"Patient/{medplumId}" };
        await OnStandIn("Condition", new { resourceType = "Condition", subject, code = new { text = "Hypertension" } });
        await OnStandIn("Observation", new { resourceType = "Observation", subject, code = new { coding = new[] { new { code = "8480-6", display = "Systolic" } } }, valueQuantity = new { value = 150, unit = "mmHg" } });
        await OnStandIn("AllergyIntolerance", new { resourceType = "AllergyIntolerance", patient = subject, code = new { text = "Penicillin" } });
        await OnStandIn("MedicationRequest", new { resourceType = "MedicationRequest", subject, status = "active", medicationCodeableConcept = new { text = "Lisinopril" } });
        await OnStandIn("CarePlan", new { resourceType = "CarePlan", subject, status = "active", intent = "plan", title = "Lower BP" });

        // The chart is asked for by local id, while its records are looked up on the FHIR server
        // by the pushed id.
        var chart = await Json(await Client().GetAsync($"/api/Patients/{id}/chart"));

        // fullName joins given and family names with a space, so "Ana" from CreatePatient plus
        // "Charted" gives "Ana Charted".
        Assert.Equal("Ana Charted", chart.GetProperty("fullName").GetString());
        Assert.Equal("Hypertension", chart.GetProperty("conditions")[0].GetProperty("display").GetString());
        // In the chart, valueQuantity is the bare number 150, not the quantity object.
        Assert.Equal(150, chart.GetProperty("observations")[0].GetProperty("valueQuantity").GetDouble());
        Assert.Equal("Penicillin", chart.GetProperty("allergies")[0].GetProperty("substance").GetString());
        Assert.Equal("Lisinopril", chart.GetProperty("medications")[0].GetProperty("medication").GetString());
        Assert.Equal("Lower BP", chart.GetProperty("carePlans")[0].GetProperty("title").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Client().GetAsync($"/api/Patients/{Guid.NewGuid()}/chart")).StatusCode);
    }

    [Fact]
    public async Task Lists_the_record_server_resource_types()
    {
        Assert.Contains("AllergyIntolerance", await Client().GetStringAsync("/api/medplum/resources/types"));
    }

    [Fact]
    public async Task Browses_one_patients_resources_of_a_type()
    {
        var medplumId = await OnStandIn("Patient", new { resourceType = "Patient" });
        await OnStandIn("AllergyIntolerance", new { resourceType = "AllergyIntolerance", patient = new { reference = $"Patient/{medplumId}" } });

        // The type in the path is lower case, and patientId is the record-server id, not a local
        // one.
        var found = await Json(await Client().GetAsync($"/api/medplum/resources/allergyintolerance?patientId={medplumId}"));

        Assert.Equal(1, found.GetProperty("count").GetInt32());
        // An unknown resource type answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client().GetAsync("/api/medplum/resources/Unknown")).StatusCode);
    }

    [Fact]
    public async Task Reads_with_a_new_token_when_the_record_server_refuses_the_kept_one()
    {
        var medplumId = await OnStandIn("Patient", new { resourceType = "Patient", name = new[] { new { family = "Kept" } } });
        // Writes a token the FHIR server refuses into .env, with an expiry an hour ahead, so the
        // API still treats it as valid and sends it first.
        EnvTokenStore.SaveMedplumToken(Path.Combine(Directory.GetCurrentDirectory(), ".env"), "refused-token", DateTime.UtcNow.AddHours(1));

        // The id passed is the FHIR server's id from OnStandIn, and the chart still answers with
        // that patient's name.
        var chart = await Client().GetAsync($"/api/Patients/{medplumId}/chart");

        Assert.Equal("Kept", (await Json(chart)).GetProperty("fullName").GetString());
        // After the refusal, the stored token has been replaced, so later calls start with the new
        // one.
        Assert.NotEqual("refused-token", EnvTokenStore.TryLoadMedplumToken(Path.Combine(Directory.GetCurrentDirectory(), ".env")).Token);
    }
}
