extern alias app;
using System.Net.Http.Json;
using System.Text.Json;
using FhirStandIn.Testing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;

// RuleEngineTests changes the working directory, where the rules are read from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDS.API.Tests;

using app::CDS.API.DTOs;
using Program = app::Program;

/// <summary>The jobs through the program, against the FHIR stand-in holding two patients with different records.</summary>
public class CdsApiTests : IAsyncLifetime
{
    private const string RedirectUri = "http://127.0.0.1:5500/Frontend/callback.html";
    private FhirStandInHost _fhir = null!;
    private WebApplicationFactory<Program> _factory = null!;
    private HttpClient _client = null!;
    private string _doe = null!, _roe = null!;

    public async Task InitializeAsync()
    {
        _fhir = await FhirStandInHost.StartAsync();
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("Medplum:BaseUrl", _fhir.FhirBaseUrl)
            .UseSetting("Medplum:AccessToken", "test-access-token")
            .UseSetting("Medplum:TokenUrl", _fhir.BaseUrl + "/oauth2/token")
            .UseSetting("Medplum:ClientId", "test-client")
            .UseSetting("Medplum:ClientSecret", "test-secret")
            .UseSetting("Medplum:RedirectUri", RedirectUri));
        _client = _factory.CreateClient();
        // Doe gets a penicillin allergy with amoxicillin, systolic 165 and HbA1c 7.2, which the
        // dashboard test expects to raise all three alerts and High risk; Roe's peanut,
        // salbutamol, 118 and 5.4 are expected to raise none and give Low risk.
        _doe = await CreatePatientAsync("Doe", "Penicillin", "Amoxicillin", 165, 7.2m);
        _roe = await CreatePatientAsync("Roe", "Peanut", "Salbutamol", 118, 5.4m);
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        await _fhir.DisposeAsync();
    }

    [Fact]
    public async Task Dashboard_holds_each_patients_own_data_and_alerts()
    {
        var doe = (await _client.GetFromJsonAsync<DashboardResponse>($"/api/CDS/{_doe}"))!;
        var roe = (await _client.GetFromJsonAsync<DashboardResponse>($"/api/CDS/{_roe}"))!;

        Assert.Equal(("Test Doe", "Condition of Doe", "Visit of Doe", "High"),
            (doe.Patient, doe.Conditions.Single().ConditionName, doe.Encounter!.EncounterType, doe.RiskLevel));
        // The titles are compared as an ordered sequence, so the program must also keep this order
        // of alerts.
        Assert.Equal(["Penicillin Allergy Conflict", "Hypertension Risk", "Metabolic Risk"], doe.Alerts.Select(a => a.Title));
        Assert.Equal(("Test Roe", "Condition of Roe", "Low"), (roe.Patient, roe.Conditions.Single().ConditionName, roe.RiskLevel));
        Assert.Empty(roe.Alerts);
    }

    [Fact]
    public async Task Dashboard_reads_every_page_of_a_search()
    {
        using var fhir = _fhir.CreateFhirClient();
        var id = await PostAsync(fhir, "Patient", new { birthDate = "1990-01-01" });
        var subject = new { reference = "Patient/" + id };
        for (var i = 0; i < 21; i++)
            await fhir.PostAsJsonAsync("Observation", new { subject, code = new { text = "Heart Rate" }, valueQuantity = new { value = 70 } });
        await fhir.PostAsJsonAsync("Observation", new { subject, code = new { text = "HbA1c" }, valueQuantity = new { value = 9.1 } });

        var dashboard = (await _client.GetFromJsonAsync<DashboardResponse>($"/api/CDS/{id}"))!;

        Assert.Equal(22, dashboard.Observations.Count);
        Assert.Contains("Metabolic Risk", dashboard.Alerts.Select(a => a.Title));
    }

    [Fact]
    public async Task Blood_pressure_reads_systolic_first_whatever_the_stored_order()
    {
        using var fhir = _fhir.CreateFhirClient();
        var id = await PostAsync(fhir, "Patient", new { birthDate = "1950-01-01" });
        // Each component carries only a LOINC code and a value; 8480-6 is the systolic and 8462-4
        // the diastolic code, and the diastolic is stored first here.
        static object Component(string code, int value) => new { code = new { coding = new[] { new { system = "http://loinc.org", code } } }, valueQuantity = new { value } };
        await fhir.PostAsJsonAsync("Observation", new { subject = new { reference = "Patient/" + id }, code = new { text = "Blood Pressure" }, component = new[] { Component("8462-4", 95), Component("8480-6", 170) } });

        var dashboard = (await _client.GetFromJsonAsync<DashboardResponse>($"/api/CDS/{id}"))!;

        // 170/95 rather than 95/170 shows the program orders the pair by component code, not by
        // position.
        Assert.Equal("170/95", dashboard.Observations.Single().Value);
        Assert.Contains("Hypertension Risk", dashboard.Alerts.Select(a => a.Title));
    }

    /// <summary>
    /// Each route is asked for Doe only, so Roe's matching value must be absent; the observations
    /// case expects 165/80 because the seeded components have no codes and hold systolic first,
    /// then 80.
    /// </summary>
    [Theory]
    [InlineData("real", "Test Doe", "Test Roe")]
    [InlineData("conditions", "Condition of Doe", "Condition of Roe")]
    [InlineData("allergies", "Penicillin", "Peanut")]
    [InlineData("medications", "Amoxicillin", "Salbutamol")]
    [InlineData("observations", "165/80", "118/80")]
    [InlineData("encounter", "Visit of Doe", "Visit of Roe")]
    [InlineData("servicerequests", "Request for Doe", "Request for Roe")]
    public async Task Patient_routes_answer_that_patients_resources(string route, string own, string others)
    {
        var body = await _client.GetStringAsync($"/api/Patient/{route}/{_doe}");

        Assert.Contains(own, body);
        Assert.DoesNotContain(others, body);
    }

    [Fact]
    public async Task Patient_count_counts_the_servers_patients()
    {
        Assert.Equal("2", await _client.GetStringAsync("/api/Patient/patientcount"));
    }

    [Fact]
    public async Task Token_exchanges_a_code_from_the_sign_in()
    {
        using var signIn = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var authorize = await signIn.GetAsync(
            $"{_fhir.BaseUrl}/oauth2/authorize?response_type=code&client_id=test-client&redirect_uri={Uri.EscapeDataString(RedirectUri)}&scope=openid");
        var code = QueryHelpers.ParseQuery(authorize.Headers.Location!.Query)["code"].ToString();

        // The program's token route is given only the code and exchanges it at its configured
        // token URL with the test client's credentials.
        var token = await (await _client.PostAsJsonAsync("/api/auth/token", new { code })).Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal("Bearer", token.GetProperty("token_type").GetString());
    }

    // A patient born in 1950 with one record of each kind, named after the family name
    private async Task<string> CreatePatientAsync(string family, string allergy, string medication, int systolic, decimal hba1c)
    {
        using var fhir = _fhir.CreateFhirClient();
        // Shares one authorized FHIR client for all resources of this patient.
        Task<string> Post(string type, object resource) => PostAsync(fhir, type, resource);

        // Given name "Test" with the family name yields display names such as "Test Doe".
        var id = await Post("Patient", new { name = new[] { new { given = new[] { "Test" }, family } }, gender = "male", birthDate = "1950-01-01" });
        var subject = new { reference = "Patient/" + id };
        await Post("AllergyIntolerance", new { patient = subject, code = new { text = allergy } });
        await Post("MedicationRequest", new { subject, medicationCodeableConcept = new { text = medication } });
        // The components have no codes: the first value is the systolic and the second a fixed
        // diastolic of 80.
        await Post("Observation", new { subject, code = new { text = "Blood Pressure" }, component = new[] { new { valueQuantity = new { value = systolic } }, new { valueQuantity = new { value = 80 } } } });
        await Post("Observation", new { subject, code = new { text = "HbA1c" }, valueQuantity = new { value = hba1c } });
        await Post("Condition", new { subject, code = new { text = "Condition of " + family } });
        await Post("Encounter", new { subject, type = new[] { new { text = "Visit of " + family } } });
        await Post("ServiceRequest", new { subject, code = new { text = "Request for " + family } });
        return id;
    }

    // Stores a resource on the stand-in; returns the id it was given
    private static async Task<string> PostAsync(HttpClient fhir, string type, object resource) =>
        (await (await fhir.PostAsJsonAsync(type, resource)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;
}
