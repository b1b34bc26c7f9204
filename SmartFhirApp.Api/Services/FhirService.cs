using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

public class FhirService : IFhirService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<FhirService> _logger;

    public FhirService(IHttpClientFactory httpClientFactory, ILogger<FhirService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task<JsonNode> FetchPatientEverythingAsync(SmartSession session)
    {
        var client = CreateAuthenticatedClient(session);
        // $everything returns all the patient's resources as a Bundle; the entries of the pages its
        // next links point to are added to the first.
        var url = $"{session.FhirBaseUrl.TrimEnd('/')}/Patient/{session.PatientId}/$everything";

        var response = await client.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("$everything failed ({Status}) for patient {PatientId}; caller should fall back to per-type search.", response.StatusCode, session.PatientId);
            // Returns an empty Bundle instead of throwing, so the mappers simply yield no entries.
            return new JsonObject { ["resourceType"] = "Bundle", ["entry"] = new JsonArray() };
        }

        var body = await response.Content.ReadAsStringAsync();
        // Parse throws on malformed JSON. It returns null only for a literal null body.
        return await WithNextPagesAsync(client, JsonNode.Parse(body) ?? new JsonObject());
    }

    public async Task<JsonNode> FetchResourceTypeAsync(SmartSession session, string resourceType, string patientId)
    {
        var client = CreateAuthenticatedClient(session);
        // A Patient is read by its id. Other types ask for up to 100 per page, and the entries of
        // the pages that next links in the bundle point to are added to the first.
        var url = resourceType == "Patient"
            ? $"{session.FhirBaseUrl.TrimEnd('/')}/Patient/{patientId}"
            : $"{session.FhirBaseUrl.TrimEnd('/')}/{resourceType}?patient={patientId}&_count=100";

        var response = await client.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Search for {ResourceType} failed with {Status}", resourceType, response.StatusCode);
            return new JsonObject { ["resourceType"] = "Bundle", ["entry"] = new JsonArray() };
        }

        var body = await response.Content.ReadAsStringAsync();
        var result = JsonNode.Parse(body) ?? new JsonObject();
        // The read answers the Patient itself; it is handed on as the one entry of a Bundle.
        return resourceType == "Patient"
            ? new JsonObject { ["resourceType"] = "Bundle", ["entry"] = new JsonArray(new JsonObject { ["resource"] = result }) }
            : await WithNextPagesAsync(client, result);
    }

    // Follows the bundle's "next" links, adding each later page's entries to the bundle's own.
    private static async Task<JsonNode> WithNextPagesAsync(HttpClient client, JsonNode bundle)
    {
        var page = bundle;
        while (page["link"] is JsonArray links
            && links.FirstOrDefault(l => l?["relation"]?.ToString() == "next")?["url"]?.ToString() is { } next)
        {
            page = JsonNode.Parse(await client.GetStringAsync(next)) ?? new JsonObject();
            foreach (var entry in page["entry"] as JsonArray ?? [])
                (bundle["entry"] as JsonArray)?.Add(entry?.DeepClone());
        }
        return bundle;
    }

    private HttpClient CreateAuthenticatedClient(SmartSession session)
    {
        // Each call gets its own client, so the bearer token set on its headers belongs to this
        // session only.
        var client = _httpClientFactory.CreateClient();
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", session.AccessToken);
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/fhir+json"));
        return client;
    }
}
