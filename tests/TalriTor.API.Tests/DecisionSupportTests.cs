/*
 * Tests the decision-support endpoints: rule evaluation and its alerts, manual alert CRUD, rules
 * added through /api/Rules, risk scoring and assessments, and care plans. NewPatient writes
 * patients and their clinical rows straight to ApplicationDbContext. Evaluate then calls
 * /api/Cds/{patientId}/evaluate over HTTP and keeps only the alerts of the rule under test.
 * Evaluating twice shows that an open alert is returned again rather than duplicated. The
 * care-plan test shows that actioning an alert lets its rule raise a new one.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TalriTor.API.Data;
using TalriTor.API.Models;

namespace TalriTor.API.Tests;

[Collection("api")]
public class DecisionSupportTests(Api api)
{
    private HttpClient Client() => api.CreateClient().WithToken(Auth.DevToken());

    /// <summary>
    /// The optional callback adds the patient's records before the single SaveChangesAsync, so the
    /// patient and its records are saved together. The callback receives patient.Id before saving,
    /// so that Id must already be set when the Patient is constructed.
    /// </summary>
    private async Task<string> NewPatient(Action<ApplicationDbContext, string>? records = null)
    {
        using var scope = api.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        var patient = new Patient { GivenName = "Test", FamilyName = Guid.NewGuid().ToString() };
        db.Patients.Add(patient);
        records?.Invoke(db, patient.Id);
        await db.SaveChangesAsync();
        return patient.Id;
    }

    /// <summary>
    /// Fails the test on any non-success answer. It then keeps only alerts whose ruleId matches, so
    /// alerts from other seeded rules do not disturb the counts.
    /// </summary>
    private static async Task<List<JsonElement>> Evaluate(HttpClient client, string patientId, string ruleId)
    {
        var response = await client.PostAsync($"/api/Cds/{patientId}/evaluate", null);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("alerts").EnumerateArray()
            .Where(a => a.GetProperty("ruleId").GetString() == ruleId).ToList();
    }

    /// <summary>
    /// Each row sets up one pairing. An Aspirin allergy with active Warfarin raises
    /// rule-allergy-aspirin-warfarin, but Ibuprofen does not. Interpretation H raises
    /// rule-lab-high, but N does not. The active condition raises rule-hypertension-bp-gap unless
    /// the observation code is also recorded.
    /// </summary>
    [Theory]
    [InlineData("Aspirin", "Warfarin 5 mg", null, false, false, "rule-allergy-aspirin-warfarin", true)]
    [InlineData("Aspirin", "Ibuprofen 200 mg", null, false, false, "rule-allergy-aspirin-warfarin", false)]
    [InlineData(null, null, "H", false, false, "rule-lab-high", true)]
    [InlineData(null, null, "N", false, false, "rule-lab-high", false)]
    [InlineData(null, null, null, true, false, "rule-hypertension-bp-gap", true)]
    [InlineData(null, null, null, true, true, "rule-hypertension-bp-gap", false)]
    public async Task Evaluate_raises_a_seeded_rule_once_while_its_alert_is_open(
        string? allergy, string? drug, string? interpretation, bool hypertension, bool bpRecorded, string ruleId, bool raised)
    {
        var patientId = await NewPatient((db, id) =>
        {
            if (allergy != null) db.Allergies.Add(new AllergyIntolerance { PatientId = id, Substance = allergy });
            if (drug != null) db.Medications.Add(new MedicationRequest { PatientId = id, MedicationDisplay = drug, Status = "active" });
            if (interpretation != null) db.Observations.Add(new Observation { PatientId = id, InterpretationCode = interpretation });
            if (hypertension) db.Conditions.Add(new Condition { PatientId = id, ConditionCode = "38341003", ClinicalStatusCode = "active" });
            if (bpRecorded) db.Observations.Add(new Observation { PatientId = id, ObservationCode = "85354-9" });
        });
        var client = Client();

        var first = await Evaluate(client, patientId, ruleId);
        // A second evaluation of the same unchanged patient must return the same alert ids. That
        // means one alert while it stays open, and none when the rule did not fire.
        var second = await Evaluate(client, patientId, ruleId);

        Assert.Equal(raised ? 1 : 0, first.Count);
        Assert.Equal(first.Select(a => a.GetProperty("id").GetInt32()), second.Select(a => a.GetProperty("id").GetInt32()));
    }

    [Fact]
    public async Task Evaluate_answers_404_for_an_unknown_patient()
    {
        var response = await Client().PostAsync($"/api/Cds/{Guid.NewGuid()}/evaluate", null);

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task Alerts_are_created_searched_updated_and_deleted()
    {
        var patientId = await NewPatient();
        var summary = "Manual " + Guid.NewGuid();
        var client = Client();

        var created = await client.PostAsJsonAsync($"/api/Cds/{patientId}/alerts",
            new { ruleId = "manual", severity = "info", summary, recommendation = "Check." });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

        var admin = api.CreateClient().WithToken(Auth.DevToken(claims: new() { ["isAdmin"] = "true" }));
        // Searching with the upper-cased summary must still find exactly this alert, so the search
        // ignores case. The listing needs the isAdmin claim, which is why the plain client below
        // gets 403.
        var found = await admin.GetFromJsonAsync<JsonElement>($"/api/cdsalerts?search={summary.ToUpper()}");
        Assert.Equal(id, found.GetProperty("data").EnumerateArray().Single().GetProperty("id").GetInt32());
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/cdsalerts")).StatusCode);

        var updated = await client.PutAsJsonAsync($"/api/Cds/{patientId}/alerts/{id}",
            new { ruleId = "manual", severity = "critical", summary, recommendation = "Check now." });
        Assert.Equal("critical", (await updated.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("severity").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/Cds/{patientId}/alerts/{id}")).StatusCode);
        // A second delete of the same id gives 404, and creating an alert for an unknown patient
        // is refused with 404 as well.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/Cds/{patientId}/alerts/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync($"/api/Cds/{Guid.NewGuid()}/alerts", new { summary })).StatusCode);
    }

    [Fact]
    public async Task A_rule_added_through_the_api_raises_its_alert_until_it_is_disabled()
    {
        // Twelve hex digits of a Guid make the rule id, the description and the condition code
        // unique to this run.
        var code = Guid.NewGuid().ToString("N")[..12];
        void WithCondition(ApplicationDbContext db, string id) =>
            db.Conditions.Add(new Condition { PatientId = id, Code = code, ClinicalStatusCode = "active" });
        // The doubled braces in the interpolated string produce literal braces. So parametersJson
        // holds a JSON object with conditionCode set to the generated code and one required
        // observation written as system|code.
        var rule = new Dictionary<string, object>
        {
            ["ruleId"] = "rule-" + code,
            ["ruleType"] = "ConditionMedicationGap",
            ["description"] = "Gap " + code,
            ["parametersJson"] = $"{{\"conditionCode\":\"{code}\",\"requiredObservationCodes\":[\"http://loinc.org|1-8\"]}}",
            ["severity"] = "info",
            ["recommendation"] = "Record it.",
            ["enabled"] = true
        };
        var client = Client();

        var created = await client.PostAsJsonAsync("/api/Rules", rule);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        // A patient with the condition but without the required observation must get exactly one
        // alert from the new rule, and its summary is the rule description.
        var alert = Assert.Single(await Evaluate(client, await NewPatient(WithCondition), "rule-" + code));
        Assert.Equal("Gap " + code, alert.GetProperty("summary").GetString());
        Assert.Contains((await client.GetFromJsonAsync<JsonElement>("/api/Rules")).EnumerateArray(), r => r.GetProperty("id").GetInt32() == id);

        rule["enabled"] = false;
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/Rules/{id}", rule)).StatusCode);
        Assert.False((await client.GetFromJsonAsync<JsonElement>($"/api/Rules/{id}")).GetProperty("enabled").GetBoolean());
        // A fresh patient with the same condition has no earlier alert, so the empty result comes
        // from the rule being disabled.
        Assert.Empty(await Evaluate(client, await NewPatient(WithCondition), "rule-" + code));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/Rules/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Rules/{id}")).StatusCode);
    }

    [Fact]
    public async Task Assess_scores_the_yes_answers_and_additional_factors()
    {
        // The patient id p-1 is never created, yet scoring must still return a result.
        var response = await Client().PostAsJsonAsync("/api/risk/p-1/assess",
            new { smoker = true, priorHospitalization = true, painScore = 9, additionalFactors = new[] { "Lives alone" } });

        var result = await response.Content.ReadFromJsonAsync<JsonElement>();
        // The score is 3: smoker, prior hospitalization and one additional factor. The painScore
        // of 9 adds nothing and is not listed as a factor, and a score of 3 must be rated High.
        Assert.Equal(3, result.GetProperty("score").GetInt32());
        Assert.Equal("High", result.GetProperty("riskLevel").GetString());
        Assert.Equal(["Smoker", "PriorHospitalization", "Lives alone"],
            result.GetProperty("contributingFactors").EnumerateArray().Select(f => f.GetString()));
    }

    [Fact]
    public async Task Risk_assessments_are_created_listed_updated_and_deleted()
    {
        var patientId = await NewPatient();
        var client = Client();
        var url = $"/api/patients/{patientId}/riskassessments";

        var created = await client.PostAsJsonAsync(url, new { status = "preliminary", noteText = "Falls" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
        var listed = await client.GetFromJsonAsync<JsonElement>($"/api/riskassessments?search={patientId}");
        // Searching by the patient id must return exactly this assessment, with a patientName that
        // begins with the given name Test followed by a space.
        Assert.StartsWith("Test ", listed.EnumerateArray().Single().GetProperty("patientName").GetString());

        // This update answers 204 with no body, so the change is read back with a GET.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{url}/{id}", new { status = "final", noteText = "Falls" })).StatusCode);
        Assert.Equal("final", (await client.GetFromJsonAsync<JsonElement>($"{url}/{id}")).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{url}/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{url}/{id}")).StatusCode);
    }

    [Fact]
    public async Task A_care_plan_from_an_alert_marks_it_actioned_so_the_rule_may_raise_again()
    {
        // An HH interpretation raises rule-lab-high, which gives an open alert to build the care
        // plan from.
        var patientId = await NewPatient((db, id) => db.Observations.Add(new Observation { PatientId = id, InterpretationCode = "HH" }));
        var client = Client();
        var alertId = (await Evaluate(client, patientId, "rule-lab-high")).Single().GetProperty("id").GetInt32();

        var response = await client.PostAsJsonAsync("/api/careplans", new { alertId, patientId, createServiceRequest = true });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var result = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.NotNull(result.GetProperty("serviceRequestId").GetString());
        var plans = await client.GetFromJsonAsync<JsonElement>($"/api/careplans/{patientId}");
        Assert.Equal(result.GetProperty("carePlanId").GetString(), plans.EnumerateArray().Single().GetProperty("id").GetString());
        // The care plan actions the alert, so the next evaluation raises a new alert with a
        // different id instead of returning the old one.
        Assert.NotEqual(alertId, (await Evaluate(client, patientId, "rule-lab-high")).Single().GetProperty("id").GetInt32());
        // Reusing the alert with a patient id that does not own it is refused with 404.
        Assert.Equal(HttpStatusCode.NotFound,
            (await client.PostAsJsonAsync("/api/careplans", new { alertId, patientId = "someone-else" })).StatusCode);
    }

    [Fact]
    public async Task Patient_care_plans_are_created_listed_updated_and_deleted()
    {
        var patientId = await NewPatient();
        var client = Client();
        var url = $"/api/patients/{patientId}/careplans";

        var created = await client.PostAsJsonAsync(url, new { status = "draft", intent = "proposal", activityStatus = "not-started" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
        Assert.Contains((await client.GetFromJsonAsync<JsonElement>("/api/careplans")).EnumerateArray(), p => p.GetProperty("id").GetString() == id);

        // The same plan id under a random patient route must give 404 for both update and delete,
        // and must leave the plan in place for the real route below.
        var other = $"/api/patients/{Guid.NewGuid()}/careplans/{id}";
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync(other, new { status = "active", intent = "plan" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync(other)).StatusCode);
        var updated = await client.PutAsJsonAsync($"{url}/{id}", new { status = "active", intent = "plan" });
        Assert.Equal("active", (await updated.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{url}/{id}")).StatusCode);
        // A second delete of the removed plan gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"{url}/{id}")).StatusCode);
    }
}
