/*
 * Drives the patient-scoped clinical record endpoints through create, read, list, update and
 * delete over HTTP with an admin token. Each test makes its own patient by writing straight to
 * ApplicationDbContext. It also tags its record with a Guid-based value, so list responses that
 * hold records from other tests can still be searched for it. The condition tests read the
 * FhirStandInHost through its FHIR client, to confirm that local changes reach it and that its
 * resources can be pulled into the database. The remaining tests check refusals: unknown patients,
 * records reached through another patient's route, and invalid bodies.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TalriTor.API.Data;
using TalriTor.API.Models;

namespace TalriTor.API.Tests;

[Collection("api")]
public class ClinicalRecordsTests(Api api)
{
    /// <summary>
    /// Every request from this client carries an isAdmin claim with the string "true". The sync
    /// test shows that without this claim the sync endpoint answers 403.
    /// </summary>
    private HttpClient Client() => api.CreateClient().WithToken(Auth.DevToken(claims: new() { ["isAdmin"] = "true" }));

    /// <summary>
    /// Inserts the patient directly through a fresh DI scope, so no patient endpoint is involved,
    /// and returns its Id as read after SaveChanges. The scope and its DbContext are disposed on
    /// return.
    /// </summary>
    private string NewPatient()
    {
        using var scope = api.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        var patient = new Patient { GivenName = "Ada", FamilyName = "Test" + Guid.NewGuid().ToString("N")[..8] };
        db.Patient.Add(patient);
        db.SaveChanges();
        return patient.Id;
    }

    /// <summary>
    /// Parses the body whatever the status code is, so callers check the status on their own.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// GetStringAsync throws on a non-success status, so each Contains check built on Text also
    /// requires the endpoint to succeed.
    /// </summary>
    private static async Task<string> Text(HttpClient client, string url) => await client.GetStringAsync(url);

    [Fact]
    public async Task Allergies_are_created_read_listed_updated_and_deleted()
    {
        var client = Client();
        var patient = NewPatient();
        // The Guid makes the substance unique, so finding it in the unfiltered /api/allergies list
        // proves this record is there.
        var substance = "Peanut-" + Guid.NewGuid();
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/allergies",
            new { clinicalStatus = "active", verificationStatus = "confirmed", type = "allergy", substance, reaction = "Hives", severity = "severe" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await Json(created)).GetProperty("id").GetString();

        var read = await Json(await client.GetAsync($"/api/allergies/{id}"));
        Assert.Equal(substance, read.GetProperty("substance").GetString());
        Assert.Equal("Hives", read.GetProperty("reaction").GetString());
        Assert.Contains(substance, await Text(client, "/api/allergies"));
        Assert.Contains(substance, await Text(client, $"/api/patients/{patient}/allergies"));
        Assert.Contains(substance, await Text(client, $"/api/patients/{patient}/allergies/{id}"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/allergies/{id}",
            new { clinicalStatus = "inactive", verificationStatus = "confirmed", type = "allergy", substance = "Latex" });
        // The update body has no patientId, yet the answer must carry the patient taken from the
        // route.
        Assert.Equal(("Latex", patient), ((await Json(updated)).GetProperty("substance").GetString(), (await Json(updated)).GetProperty("patientId").GetString()));
        Assert.Equal("Latex", (await Json(await client.GetAsync($"/api/allergies/{id}"))).GetProperty("substance").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/allergies/{id}")).StatusCode);
        // After the 204 delete, the record is also gone from the route that is not scoped to a
        // patient.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/allergies/{id}")).StatusCode);
    }

    [Fact]
    public async Task Conditions_are_kept_in_step_with_the_record_server()
    {
        var client = Client();
        var patient = NewPatient();
        // The code is E, two random digits, a dot and four hex digits, for example E42.a1b2. This
        // makes it unique enough to be found in lists and on the record server.
        var code = "E" + Random.Shared.Next(10, 99) + "." + Guid.NewGuid().ToString("N")[..4];
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/conditions",
            new { conditionCode = code, conditionDisplay = "Diabetes", clinicalStatusCode = "active", onsetDateTime = "2024-01-02T00:00:00Z" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var body = await Json(created);
        var id = body.GetProperty("id").GetString();
        // The create answer carries the id that the record server gave the Condition, and that id
        // is used to read the resource back directly.
        var medplumId = body.GetProperty("medplumId").GetString();
        Assert.Contains(code, await api.StandIn.CreateFhirClient().GetStringAsync($"Condition/{medplumId}"));

        Assert.Contains(code, await Text(client, $"/api/patients/{patient}/conditions"));
        Assert.Contains(code, await Text(client, $"/api/patients/{patient}/conditions/{id}"));
        Assert.Contains(code, await Text(client, "/api/conditions"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/conditions/{id}",
            new { conditionCode = code, conditionDisplay = "Diabetes type 2", clinicalStatusCode = "active" });
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        // The update is pushed to the record server too, so the stored Condition must now hold the
        // new display.
        Assert.Contains("Diabetes type 2", await api.StandIn.CreateFhirClient().GetStringAsync($"Condition/{medplumId}"));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/conditions/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{patient}/conditions/{id}")).StatusCode);
        // Deleting the condition locally also deletes it on the record server, which then answers
        // 404.
        Assert.Equal(HttpStatusCode.NotFound, (await api.StandIn.CreateFhirClient().GetAsync($"Condition/{medplumId}")).StatusCode);
    }

    [Fact]
    public async Task Conditions_and_observations_are_pulled_from_the_record_server()
    {
        var fhir = api.StandIn.CreateFhirClient();
        var code = Guid.NewGuid().ToString("N");
        // Both resources are posted with the same fresh code, so the database can be queried for
        // exactly what the sync brought in.
        foreach (var type in new[] { "Condition", "Observation" })
            (await fhir.PostAsJsonAsync(type, new { resourceType = type, status = "final", code = new { coding = new[] { new { code } } } })).EnsureSuccessStatusCode();
        var client = Client();

        // Without the isAdmin claim the sync is refused with 403. This call uses a patient of its
        // own.
        Assert.Equal(HttpStatusCode.Forbidden, (await api.CreateClient().WithToken(Auth.DevToken()).PostAsync($"/api/patients/{NewPatient()}/conditions/sync-from-medplum", null)).StatusCode);
        // Condition sync is routed per patient and observation sync is not; each must succeed for
        // the admin client.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/patients/{NewPatient()}/conditions/sync-from-medplum", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/observations/sync-from-medplum", null)).StatusCode);

        using var scope = api.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // Exactly one row must exist for each code after the syncs, so a duplicate import would
        // fail this check.
        Assert.Equal(1, db.Condition.Count(c => c.Code == code));
        Assert.Equal(1, db.Observation.Count(o => o.Code == code));
    }

    [Fact]
    public async Task Encounters_are_created_read_listed_updated_and_deleted()
    {
        var client = Client();
        var patient = NewPatient();
        var reason = "Checkup-" + Guid.NewGuid();
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/encounters",
            new { encounterType = "ambulatory", encounterDate = "2024-03-04T10:00:00Z", status = "planned", reason });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await Json(created)).GetProperty("id").GetString();

        Assert.Contains(reason, await Text(client, $"/api/patients/{patient}/encounters"));
        Assert.Contains(reason, await Text(client, $"/api/patients/{patient}/encounters/{id}"));
        Assert.Contains(reason, await Text(client, "/api/encounters"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/encounters/{id}",
            new { encounterType = "ambulatory", encounterDate = "2024-03-04T10:00:00Z", status = "finished", reason });
        Assert.Equal("finished", (await Json(updated)).GetProperty("status").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/encounters/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{patient}/encounters/{id}")).StatusCode);
    }

    [Fact]
    public async Task Medications_are_created_read_listed_updated_and_deleted()
    {
        var client = Client();
        var patient = NewPatient();
        var code = Guid.NewGuid().ToString("N");
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/medications",
            new { status = "active", intent = "order", medicationCode = code, medicationDisplay = "Metformin" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await Json(created)).GetProperty("id").GetString();

        Assert.Contains(code, await Text(client, $"/api/patients/{patient}/medications"));
        Assert.Contains(code, await Text(client, $"/api/patients/{patient}/medications/{id}"));
        Assert.Contains(code, await Text(client, "/api/medications"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/medications/{id}",
            new { status = "stopped", intent = "order", medicationCode = code });
        Assert.Equal("stopped", (await Json(updated)).GetProperty("status").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/medications/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{patient}/medications/{id}")).StatusCode);
    }

    [Fact]
    public async Task Observations_are_created_read_listed_updated_and_deleted()
    {
        var client = Client();
        var patient = NewPatient();
        var display = "Heart rate " + Guid.NewGuid();
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/observations",
            new { status = "final", observationCode = "8867-4", observationDisplay = display });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // The observation create answer wraps the record in an observation property, whereas the
        // other record types here return their id at the top level.
        var id = (await Json(created)).GetProperty("observation").GetProperty("id").GetString();

        Assert.Contains(display, await Text(client, $"/api/observations/{id}"));
        Assert.Contains(display, await Text(client, "/api/observations"));
        Assert.Contains(display, await Text(client, $"/api/patients/{patient}/observations"));
        Assert.Contains(display, await Text(client, $"/api/patients/{patient}/observations/{id}"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/observations/{id}",
            new { status = "amended", observationCode = "8867-4", observationDisplay = display });
        // The update answer uses the same observation wrapper as create.
        Assert.Equal("amended", (await Json(updated)).GetProperty("observation").GetProperty("status").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/observations/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/observations/{id}")).StatusCode);
    }

    [Fact]
    public async Task Service_requests_are_created_read_listed_updated_and_deleted()
    {
        var client = Client();
        var patient = NewPatient();
        var value = Guid.NewGuid().ToString();
        var created = await client.PostAsJsonAsync($"/api/patients/{patient}/servicerequests",
            new { identifierSystem = "urn:test", identifierValue = value, status = "active", intent = "order" });
        // Service request creation answers 200 OK, not the 201 Created that the other record types
        // give.
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var id = (await Json(created)).GetProperty("id").GetString();

        Assert.Contains(value, await Text(client, $"/api/patients/{patient}/servicerequests/{id}"));
        // The full list is searched for the id, not for the identifier value.
        Assert.Contains(id!, await Text(client, "/api/servicerequests"));

        var updated = await client.PutAsJsonAsync($"/api/patients/{patient}/servicerequests/{id}",
            new { identifierSystem = "urn:test", identifierValue = value, status = "completed", intent = "order" });
        Assert.Equal("completed", (await Json(updated)).GetProperty("status").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/patients/{patient}/servicerequests/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{patient}/servicerequests/{id}")).StatusCode);
    }

    /// <summary>
    /// Each row pairs a record type with the status it must give for a patient id that no patient
    /// has. Allergies and observations give 404, while conditions, encounters and medications give
    /// 403.
    /// </summary>
    [Theory]
    [InlineData("allergies", HttpStatusCode.NotFound)]
    [InlineData("observations", HttpStatusCode.NotFound)]
    [InlineData("conditions", HttpStatusCode.Forbidden)]
    [InlineData("encounters", HttpStatusCode.Forbidden)]
    [InlineData("medications", HttpStatusCode.Forbidden)]
    public async Task An_unknown_patient_is_turned_away(string records, HttpStatusCode expected)
    {
        var response = await Client().GetAsync($"/api/patients/{Guid.NewGuid()}/{records}");

        Assert.Equal(expected, response.StatusCode);
    }

    [Fact]
    public async Task A_record_of_another_patient_is_not_reached_through_this_patients_route()
    {
        var client = Client();
        var owner = NewPatient();
        var other = NewPatient();
        // Records are created under owner and then requested through other's route.
        var allergy = (await Json(await client.PostAsJsonAsync($"/api/patients/{owner}/allergies",
            new { clinicalStatus = "active", verificationStatus = "confirmed", type = "allergy", substance = "Egg" }))).GetProperty("id").GetString();
        var observation = (await Json(await client.PostAsJsonAsync($"/api/patients/{owner}/observations",
            new { status = "final", observationCode = "8867-4" }))).GetProperty("observation").GetProperty("id").GetString();
        var request = (await Json(await client.PostAsJsonAsync($"/api/patients/{owner}/servicerequests",
            new { identifierSystem = "urn:test", identifierValue = "x", status = "active", intent = "order" }))).GetProperty("id").GetString();

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{other}/allergies/{allergy}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{other}/observations/{observation}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{other}/servicerequests/{request}")).StatusCode);
        // The delete under the wrong patient is refused. The next line proves it removed nothing,
        // because the owner's route still returns the record.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/patients/{other}/servicerequests/{request}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/patients/{owner}/servicerequests/{request}")).StatusCode);

        var records = new Dictionary<string, object>
        {
            ["allergies"] = new { clinicalStatus = "active", verificationStatus = "confirmed", type = "allergy", substance = "Egg" },
            ["conditions"] = new { conditionCode = "I10", clinicalStatusCode = "active" },
            ["encounters"] = new { encounterType = "ambulatory", encounterDate = "2024-03-04T10:00:00Z", status = "planned" },
            ["medications"] = new { status = "active", intent = "order", medicationCode = "860975" },
        };
        // All four types are checked for GET, PUT and DELETE. The PUT reuses the create body, so
        // only the patient in the route is wrong.
        foreach (var (type, body) in records)
        {
            var id = (await Json(await client.PostAsJsonAsync($"/api/patients/{owner}/{type}", body))).GetProperty("id").GetString();
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/patients/{other}/{type}/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"/api/patients/{other}/{type}/{id}", body)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/patients/{other}/{type}/{id}")).StatusCode);
            // This runs last, after the refused update and delete, so the record must still be
            // readable under its owner and still carry the owner's id.
            Assert.Contains(owner, await Text(client, $"/api/patients/{owner}/{type}/{id}"));
        }
    }

    /// <summary>
    /// Each body leaves out or spoils one field, and the errors object must hold that field's key
    /// in PascalCase. For example, the allergy body has no clinicalStatus, so errors.ClinicalStatus
    /// must exist, and the encounter status lost is refused.
    /// </summary>
    [Theory]
    [InlineData("allergies", """{"verificationStatus":"confirmed","type":"allergy"}""", "ClinicalStatus")]
    [InlineData("encounters", """{"encounterType":"ambulatory","encounterDate":"2024-01-01","status":"lost"}""", "Status")]
    [InlineData("medications", """{"status":"active","intent":"order"}""", "MedicationCode")]
    [InlineData("observations", """{"status":"final"}""", "ObservationCode")]
    public async Task An_invalid_record_is_refused_with_its_errors(string records, string body, string field)
    {
        // Raw JSON in a StringContent sends exactly the fields written, with no nulls for the
        // missing ones.
        var response = await Client().PostAsync($"/api/patients/{NewPatient()}/{records}",
            new StringContent(body, Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // TryGetProperty only checks that the key exists; it does not check the error messages.
        Assert.True((await Json(response)).GetProperty("errors").TryGetProperty(field, out _));
    }
}
