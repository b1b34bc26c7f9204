/*
 * Synchronizes local clinical entities with a remote FHIR server over REST. Per-type methods turn
 * an entity into an anonymous FHIR-shaped object and hand it to one generic create, update or
 * delete helper. Pull methods and the chart read search results through one paging helper and map
 * the JSON back into new entities or DTOs. All traffic goes through SendAsync on one named
 * HttpClient with a per-request bearer token. Each helper asks the auth service for a token before
 * sending and again after a 401, and turns errors into log entries plus null, a partial list or a
 * plain return.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using TalriTor.API.DTOs;

namespace TalriTor.API.Services
{
    public partial class MedplumFhirService : IMedplumFhirService
    {
        /// <summary>
        /// Shared by every request this service makes; each request carries its own bearer header
        /// (SendAsync), so concurrent calls on the same client never see each other's token.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Asked for a token before each helper's first request and again after a 401; apart from
        /// the paging loop, which keeps its token across pages, no token outlives one call.
        /// </summary>
        private readonly IMedplumAuthService _authService;
        private readonly ILogger<MedplumFhirService> _logger;

        public MedplumFhirService(
            IHttpClientFactory httpClientFactory,
            IMedplumAuthService authService,
            ILogger<MedplumFhirService> logger)
        {
            // The URLs handed to SendAsync are relative, such as "Patient" or "Patient/p1", and
            // HttpClient resolves those only against a BaseAddress on this named client; absolute
            // next-page links are sent as they are.
            _httpClient = httpClientFactory.CreateClient("Medplum");
            _authService = authService;
            _logger = logger;
        }

        #region Helper Methods

        /// <summary>
        /// The readable name of a CodeableConcept: its text, else the first coding's display, else
        /// that coding's code.
        /// </summary>
        private static string? GetCodeDisplay(JsonElement codeableConcept)
        {
            // Anything other than a JSON object yields null, including the default (Undefined)
            // element the chart mapping passes when a resource has no "code" property.
            if (codeableConcept.ValueKind != JsonValueKind.Object) return null;
            // Text takes precedence: {"text":"T","coding":[{"display":"D"}]} returns "T".
            if (codeableConcept.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
                return text.GetString();
            // Only coding[0] is consulted; if it has neither display nor code, later codings are
            // not tried and the result is null.
            if (codeableConcept.TryGetProperty("coding", out var coding) && coding.ValueKind == JsonValueKind.Array && coding.GetArrayLength() > 0)
            {
                var first = coding[0];
                if (first.TryGetProperty("display", out var display) && display.ValueKind == JsonValueKind.String)
                    return display.GetString();
                // Last resort: {"coding":[{"system":"s","code":"X1"}]} with no text or display
                // returns "X1".
                if (first.TryGetProperty("code", out var code) && code.ValueKind == JsonValueKind.String)
                    return code.GetString();
            }
            return null;
        }

        /// <summary>
        /// Sends one request to the FHIR base with the bearer token on the request itself.
        /// </summary>
        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string accessToken, HttpContent? content = null)
        {
            // A new HttpRequestMessage is built per call because a request message cannot be sent
            // twice; the 401 retries therefore call this method again instead of resending.
            var request = new HttpRequestMessage(method, url) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // The returned task faults on a network failure or timeout, and every caller awaits it
            // inside a try so that becomes a logged failure.
            return _httpClient.SendAsync(request);
        }

        /// <summary>
        /// Generic helper to perform FHIR POST with OAuth refresh on 401. A callerToken (e.g. the
        /// signed-in user's) is sent first; the retry uses the auth service's token.
        /// </summary>
        internal async Task<string?> CreateResourceInMedplumInternalAsync(string resourceName, object fhirResource, string? callerToken = null)
        {
            // A null resource returns null before any token or network call. Every failure path
            // also returns null, so callers cannot tell this case from a rejected POST.
            if (fhirResource == null)
            {
                _logger.LogError("Cannot create {Resource} because FHIR resource is null", resourceName);
                return null;
            }

            // Serialized once, and the same string content goes out on the first POST and on the
            // retry; WriteIndented only adds whitespace for the log.
            var fhirJson = JsonSerializer.Serialize(fhirResource, new JsonSerializerOptions { WriteIndented = true });
            _logger.LogInformation("Posting {Resource} to Medplum. Payload: {Payload}", resourceName, fhirJson);

            // The auth service is asked even when the caller brings a token, so that its answer
            // after a 401 is a new token rather than the one kept in .env.
            var accessToken = await _authService.GetAccessTokenAsync();
            accessToken = callerToken ?? accessToken;
            // An empty callerToken is not null, so ?? keeps it and the method returns null here
            // even when the auth service supplied a token. For example, callerToken "" gives null,
            // while callerToken null falls back to the auth token.
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger.LogError("No valid access token for {Resource} creation", resourceName);
                return null;
            }

            // Sent as application/fhir+json in UTF-8, the FHIR JSON media type.
            var content = new StringContent(fhirJson, Encoding.UTF8, "application/fhir+json");
            HttpResponseMessage response;

            try
            {
                // resourceName doubles as the relative path, so "Observation" posts to
                // <base>/Observation, a FHIR create that lets the server assign the id.
                response = await SendAsync(HttpMethod.Post, resourceName, accessToken, content);

                // If 401 → force token refresh and retry once
                if (!response.IsSuccessStatusCode && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Only a 401 is retried, and only once; 403, 404 or 5xx responses go straight
                    // to the failure check below.
                    _logger.LogWarning("401 Unauthorized → refreshing token and retrying for {Resource}", resourceName);

                    // If this second token is empty, the first 401 response is dropped and null is
                    // returned without another request.
                    accessToken = await _authService.GetAccessTokenAsync();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        _logger.LogError("Failed to refresh access token for {Resource}", resourceName);
                        return null;
                    }

                    // This response replaces the first one. A second 401 is not retried; the
                    // failure check reports it.
                    response = await SendAsync(HttpMethod.Post, resourceName, accessToken, content);
                }

                // After one or two attempts, any status outside 200–299 returns null; the body is
                // read only so the server's error text reaches the log.
                if (!response.IsSuccessStatusCode)
                {
                    var errorBody = await response.Content.ReadAsStringAsync();
                    _logger.LogError(
                        "Failed to create {Resource} in Medplum. Status: {Status}, Body: {Body}",
                        resourceName, response.StatusCode, errorBody);
                    return null;
                }

                // A 2xx body that is not JSON makes JsonDocument.Parse throw, and the catch below
                // logs it and returns null.
                var responseBody = await response.Content.ReadAsStringAsync();
                using var doc = JsonDocument.Parse(responseBody);

                // Extract only the "id" field
                if (doc.RootElement.TryGetProperty("id", out var idElement))
                {
                    // Only the server-assigned id is returned: a body
                    // {"resourceType":"Patient","id":"p1","meta":{"versionId":"1"}} gives "p1" and
                    // meta is ignored. A non-string id makes GetString throw, which is caught
                    // below.
                    var medplumId = idElement.GetString();
                    _logger.LogInformation("{Resource} created in Medplum successfully. Medplum ID: {MedplumId}", resourceName, medplumId);
                    return medplumId;
                }
                else
                {
                    // A 2xx body without an id counts as a failure and gives the same null as a
                    // rejected request.
                    _logger.LogError("Medplum did not return an ID for {Resource}", resourceName);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and JSON errors all end here; the exception is logged
                // and the caller gets null.
                _logger.LogError(ex, "Exception while creating {Resource} in Medplum", resourceName);
                return null;
            }
        }

        /// <summary>
        /// Generic helper to perform FHIR PUT (update) with OAuth refresh on 401
        /// </summary>
        private async Task UpdateResourceInMedplumInternalAsync(string resourceName, string medplumId, object fhirResource)
        {
            // The server id is needed because the request targets {resource}/{id}; without it only
            // a log entry is written and nothing is sent.
            if (fhirResource == null || string.IsNullOrEmpty(medplumId))
            {
                _logger.LogError("Cannot update {Resource} because FHIR resource or Medplum ID is null", resourceName);
                return;
            }

            // FHIR Update requires the URL and payload to both have the same resource ID
            var fhirJson = JsonSerializer.Serialize(fhirResource, new JsonSerializerOptions { WriteIndented = true });
            _logger.LogInformation("Updating {Resource} in Medplum ({MedplumId}). Payload: {Payload}", resourceName, medplumId, fhirJson);

            // Unlike create, no caller token is accepted; both attempts use tokens from the auth
            // service.
            var accessToken = await _authService.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger.LogError("No valid access token for updating {Resource}", resourceName);
                return;
            }

            // Built once and reused for the retry, as in the create helper.
            var content = new StringContent(fhirJson, Encoding.UTF8, "application/fhir+json");
            HttpResponseMessage response;

            try
            {
                // For example, ("Patient", "p1") sends PUT Patient/p1, the FHIR update that
                // replaces the stored resource with this body.
                response = await SendAsync(HttpMethod.Put, $"{resourceName}/{medplumId}", accessToken, content);

                // If 401 → force token refresh and retry once
                if (!response.IsSuccessStatusCode && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    _logger.LogWarning("401 Unauthorized → refreshing token and retrying update for {Resource}", resourceName);

                    // An empty refreshed token ends the update with an error log and no second
                    // request.
                    accessToken = await _authService.GetAccessTokenAsync();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        _logger.LogError("Failed to refresh access token for updating {Resource}", resourceName);
                        return;
                    }

                    response = await SendAsync(HttpMethod.Put, $"{resourceName}/{medplumId}", accessToken, content);
                }

                // The outcome is only logged: the returned Task completes normally on success, on
                // an HTTP failure and after a caught exception alike.
                if (!response.IsSuccessStatusCode)
                {
                    var errorBody = await response.Content.ReadAsStringAsync();
                    _logger.LogError(
                        "Failed to update {Resource} in Medplum ({MedplumId}). Status: {Status}, Body: {Body}",
                        resourceName, medplumId, response.StatusCode, errorBody);
                }
                else
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(responseBody);
                    // The new meta.versionId is read only for the log and is neither returned nor
                    // stored. A 2xx body without meta or versionId makes GetProperty throw
                    // KeyNotFoundException, which the catch logs.
                    var newVersionId = doc.RootElement.GetProperty("meta").GetProperty("versionId").GetString();
                    _logger.LogInformation("{Resource} ({MedplumId}) updated in Medplum successfully. New VersionId: {VersionId}", resourceName, medplumId, newVersionId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from reading the response stop here after
                // logging.
                _logger.LogError(ex, "Exception while updating {Resource} in Medplum ({MedplumId})", resourceName, medplumId);
            }
        }

        /// <summary>
        /// Generic helper to perform FHIR DELETE with OAuth refresh on 401
        /// </summary>
        private async Task DeleteResourceInMedplumInternalAsync(string resourceName, string medplumId)
        {
            // Without a server id there is nothing to address, so it logs and returns; the
            // per-type delete methods pass their argument straight through.
            if (string.IsNullOrEmpty(medplumId))
            {
                _logger.LogError("Cannot delete {Resource} because Medplum ID is null", resourceName);
                return;
            }

            _logger.LogInformation("Deleting {Resource} from Medplum. ID: {MedplumId}", resourceName, medplumId);

            // Only auth-service tokens are used, as in the update helper.
            var accessToken = await _authService.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger.LogError("No valid access token for deleting {Resource}", resourceName);
                return;
            }

            HttpResponseMessage response;

            try
            {
                // DELETE carries no body; for example, ("Observation", "o7") sends DELETE
                // Observation/o7.
                response = await SendAsync(HttpMethod.Delete, $"{resourceName}/{medplumId}", accessToken);

                // If 401 → force token refresh and retry once
                if (!response.IsSuccessStatusCode && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    _logger.LogWarning("401 Unauthorized → refreshing token and retrying deletion for {Resource}", resourceName);

                    // Same single-retry rule: a new token from the auth service, or an error log
                    // and return if it is empty.
                    accessToken = await _authService.GetAccessTokenAsync();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        _logger.LogError("Failed to refresh access token for deleting {Resource}", resourceName);
                        return;
                    }

                    response = await SendAsync(HttpMethod.Delete, $"{resourceName}/{medplumId}", accessToken);
                }

                // Any 2xx status, such as 200 or 204, counts as deleted and the body is not read;
                // other statuses have their body logged.
                if (!response.IsSuccessStatusCode)
                {
                    var errorBody = await response.Content.ReadAsStringAsync();
                    _logger.LogError(
                        "Failed to delete {Resource} from Medplum (ID: {MedplumId}). Status: {Status}, Body: {Body}",
                        resourceName, medplumId, response.StatusCode, errorBody);
                }
                else
                {
                    _logger.LogInformation(
                        "{Resource} {MedplumId} deleted from Medplum successfully", resourceName, medplumId);
                }
            }
            catch (Exception ex)
            {
                // Failures reach the caller only through the log, and the returned Task completes
                // normally.
                _logger.LogError(ex, "Exception while deleting {Resource} {MedplumId} from Medplum", resourceName, medplumId);
            }
        }

        /// <summary>
        /// Generic helper to GET multiple FHIR resources (e.g. Patient, Encounter) using _count
        /// </summary>
        private async Task<List<JsonElement>> GetMedplumResourcesInternalAsync(string resourceType, string? patientId = null)
        {
            // This list grows across pages and every exit returns it, so an error after page one
            // still yields the resources read so far.
            var allResources = new List<JsonElement>();
            // Fetches pages of 50; with patientId it filters by the FHIR "subject" search
            // parameter ("patient" for AllergyIntolerance, which has no subject), so it suits only
            // resource types that have one of them.
            var patientParameter = resourceType == "AllergyIntolerance" ? "patient" : "subject";
            // For example, ("Condition", "p1") gives "Condition?subject=Patient/p1&_count=50",
            // ("AllergyIntolerance", "p1") gives
            // "AllergyIntolerance?patient=Patient/p1&_count=50", and without patientId "Patient"
            // gives "Patient?_count=50".
            string? url = string.IsNullOrEmpty(patientId) 
                ? $"{resourceType}?_count=50" 
                : $"{resourceType}?{patientParameter}=Patient/{patientId}&_count=50";

            try
            {
                // A 401 is retried once with a new token, as the write helpers do; a failed page
                // ends the loop and the pages already read are still returned.
                var token = await _authService.GetAccessTokenAsync();
                // With no token the empty list is returned, which callers cannot tell apart from a
                // type that has no resources.
                if (string.IsNullOrEmpty(token))
                {
                    _logger.LogWarning("Cannot pull {ResourceType} from Medplum because token is null", resourceType);
                    return allResources;
                }

                // One iteration per page. The loop ends when a page has no next link, when a page
                // fails, or when an exception is thrown.
                while (!string.IsNullOrEmpty(url))
                {
                    _logger.LogDebug("Calling Medplum API: {Url}", url);

                    // The first page uses the relative URL built above; later pages use the
                    // server's next link, which HttpClient sends unchanged when it is absolute.
                    var response = await SendAsync(HttpMethod.Get, url, token);
                    // The condition both tests for 401 and replaces token, so a refreshed token is
                    // kept for every later page. If the new token is empty, no retry is sent and
                    // the 401 response falls through to the failure branch.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized &&
                        !string.IsNullOrEmpty(token = await _authService.GetAccessTokenAsync()))
                        response = await SendAsync(HttpMethod.Get, url, token);
                    if (!response.IsSuccessStatusCode)
                    {
                        var errorBody = await response.Content.ReadAsStringAsync();
                        _logger.LogError("Failed to pull {ResourceType} from Medplum. URL: {Url}. Status: {Status}, Body: {Body}",
                            resourceType, url, response.StatusCode, errorBody);
                        // break rather than return, so earlier pages stay in the list and the
                        // total is still logged.
                        break;
                    }

                    var content = await response.Content.ReadAsStringAsync();
                    // The document is disposed at the end of each iteration, so anything kept
                    // beyond it has to be cloned.
                    using var doc = JsonDocument.Parse(content);

                    // FHIR bundle entries
                    if (doc.RootElement.TryGetProperty("entry", out var entries))
                    {
                        // A bundle without "entry", as for a search with no matches, adds nothing,
                        // and the link check below still runs.
                        foreach (var entry in entries.EnumerateArray())
                        {
                            if (entry.TryGetProperty("resource", out var resource))
                            {
                                // Clone copies the element out of the pooled document; a plain
                                // reference into doc would throw ObjectDisposedException once this
                                // iteration ends.
                                allResources.Add(resource.Clone());
                            }
                        }
                    }

                    // Pagination via link next
                    url = null;
                    // url was cleared just before this check, so a page with no "link" array or no
                    // next relation ends the loop.
                    if (doc.RootElement.TryGetProperty("link", out var links))
                    {
                        foreach (var link in links.EnumerateArray())
                        {
                            // Accepts "relation" (the FHIR name) or "rel". When neither exists,
                            // relProp is the default element with ValueKind Undefined, which the
                            // next check tests before calling GetString.
                            var relProp = link.TryGetProperty("relation", out var relationValue) ? relationValue : 
                                         link.TryGetProperty("rel", out var relValue) ? relValue : default;

                            // For example, links
                            // [{"relation":"self","url":"A"},{"relation":"next","url":"B"}] set
                            // url to "B" and stop the scan; a next link without "url" is passed
                            // over.
                            if (relProp.ValueKind != JsonValueKind.Undefined &&
                                relProp.GetString() == "next" &&
                                link.TryGetProperty("url", out var nextUrlProp))
                            {
                                url = nextUrlProp.GetString();
                                break;
                            }
                        }
                    }
                }

                _logger.LogInformation("Pulled {Count} {ResourceType} resources from Medplum", allResources.Count, resourceType);
                return allResources;
            }
            catch (Exception ex)
            {
                // url in the log is the page being read when the exception hit, for example
                // malformed JSON or a dropped connection; pages already collected are still
                // returned.
                _logger.LogError(ex, "Exception while pulling {ResourceType} from Medplum. URL: {Url}", resourceType, url);
                return allResources;
            }
        }

        #endregion

        /// <summary>
        /// Public entry to the paged read with no mapping, so callers get raw cloned resource
        /// elements with the same empty-or-partial failure behavior.
        /// </summary>
        public async Task<List<JsonElement>> GetMedplumResourcesAsync(string resourceType, string? patientId = null)
        {
            return await GetMedplumResourcesInternalAsync(resourceType, patientId);
        }

        public async Task<List<PatientSummaryDto>> GetPatientListAsync()
        {
            var patientResources = await GetMedplumResourcesInternalAsync("Patient");
            var patientSummaries = new List<PatientSummaryDto>();

            foreach (var res in patientResources)
            {
                // Each patient is mapped inside its own try, so one malformed resource is logged
                // and dropped while the rest are returned.
                try
                {
                    // A resource without "id" throws from GetProperty and the catch below skips
                    // it.
                    var medplumId = res.GetProperty("id").GetString();
                    // Only the first entry of "name" is used. When the property is missing or the
                    // array is empty, nameElement is default (Undefined) and the name stays
                    // "Unknown Patient".
                    var nameElement = res.TryGetProperty("name", out var names) && names.GetArrayLength() > 0 
                        ? names[0] : default;
                    
                    string fullName = "Unknown Patient";
                    if (nameElement.ValueKind != JsonValueKind.Undefined)
                    {
                        // For example, given ["A","M"] with family "B" gives "A B": only the first
                        // given name is kept, and a missing family leaves "A" once Trim removes
                        // the trailing space.
                        var given = nameElement.TryGetProperty("given", out var g) && g.GetArrayLength() > 0 
                            ? g[0].GetString() : "";
                        var family = nameElement.TryGetProperty("family", out var f) ? f.GetString() : "";
                        fullName = $"{given} {family}".Trim();
                    }

                    // Gender and birthDate pass through as the server's strings, with no
                    // lower-casing or date parsing.
                    string? gender = res.TryGetProperty("gender", out var gVal) ? gVal.GetString() : null;
                    string? dob = res.TryGetProperty("birthDate", out var dobVal) ? dobVal.GetString() : null;

                    patientSummaries.Add(new PatientSummaryDto
                    {
                        Id = medplumId,
                        FullName = fullName,
                        Gender = gender,
                        BirthDate = dob
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Patient resource to PatientSummaryDto");
                }
            }

            // Patients dropped by the catch are simply absent, so the list can be shorter than the
            // number of resources read.
            return patientSummaries;
        }

        /// <summary>
        /// Builds one patient's chart from a direct Patient read plus five filtered list reads. It
        /// returns null if the token, the patient read or any mapping step fails.
        /// </summary>
        public async Task<PatientChartDto?> GetPatientChartAsync(string patientId)
        {
            _logger.LogInformation("Assembling clinical dashboard for patient {PatientId}", patientId);

            try
            {
                // This token serves only the Patient read; the five list reads below each fetch
                // their own token inside the paging helper.
                var token = await _authService.GetAccessTokenAsync();
                if (string.IsNullOrEmpty(token))
                {
                    _logger.LogWarning("Cannot pull chart data from Medplum because token is null");
                    return null;
                }

                // 1. Get Patient Resource
                var patientResponse = await SendAsync(HttpMethod.Get, $"Patient/{patientId}", token);
                // A 401 is retried once with a fresh token, using the same assign-in-condition
                // pattern as the paging helper.
                if (patientResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized &&
                    !string.IsNullOrEmpty(token = await _authService.GetAccessTokenAsync()))
                    patientResponse = await SendAsync(HttpMethod.Get, $"Patient/{patientId}", token);
                // Any failure status, such as 404 for an unknown id, returns null rather than a
                // chart with empty sections.
                if (!patientResponse.IsSuccessStatusCode)
                {
                    _logger.LogError("Failed to find patient {PatientId} in Medplum", patientId);
                    return null;
                }

                var patientJson = await patientResponse.Content.ReadAsStringAsync();
                // Disposed when the method exits; name, gender and birth date are copied out as
                // strings before that.
                using var patientDoc = JsonDocument.Parse(patientJson);
                var root = patientDoc.RootElement;

                var fullName = "Unknown Patient";
                // Same name rule as the patient list: first name entry and first given name,
                // trimmed, else "Unknown Patient".
                if (root.TryGetProperty("name", out var names) && names.GetArrayLength() > 0)
                {
                    var nameElement = names[0];
                    var given = nameElement.TryGetProperty("given", out var g) && g.GetArrayLength() > 0
                        ? g[0].GetString() : "";
                    var family = nameElement.TryGetProperty("family", out var f) ? f.GetString() : "";
                    fullName = $"{given} {family}".Trim();
                }

                var gender = root.TryGetProperty("gender", out var gVal) ? gVal.GetString() : null;
                var birthDate = root.TryGetProperty("birthDate", out var bd) ? bd.GetString() : null;

                // 2. Fetch Conditions, Observations, Allergies, Medications, CarePlans
                var resourceTypes = new[] { "Condition", "Observation", "AllergyIntolerance", "MedicationRequest", "CarePlan" };
                // The five list reads run concurrently on the shared client, each request with its
                // own authorization header.
                var chartTasks = resourceTypes.Select(rt => 
                    GetMedplumResourcesInternalAsync(rt, patientId)
                ).ToList();

                // WhenAll returns results in task order, not completion order, so each type's
                // position in resourceTypes fixes its slot below. Each list read catches its own
                // errors, so one failing type gives an empty or partial section instead of failing
                // the chart.
                var results = await Task.WhenAll(chartTasks);

                // Conditions are sorted by the onsetDateTime string, newest first, and cut to 20.
                // Text comparison orders these dates because FHIR dates start with the year
                // ("2024-03-01" above "2023-12-31"), and conditions with no onset (null) sort
                // last. A resource without "id" throws inside the mapping, and the whole chart
                // then returns null.
                var conditionResources = results[0];
                // Observations are sorted the same way on effectiveDateTime and cut to 30; those
                // without effectiveDateTime have null and sort last. valueQuantity.value is read
                // with GetDouble, so a non-numeric value throws and fails the whole chart.
                var observationResources = results[1];
                // Allergies are neither sorted nor limited. Status is
                // clinicalStatus.coding[0].code or "unknown", and the substance is the
                // GetCodeDisplay text of "code".
                var allergyResources = results[2];
                // Medications are read only from medicationCodeableConcept; a request without it
                // shows "Unknown Medication", and a missing status shows "unknown".
                var medicationResources = results[3];
                // Care plans fall back to status "unknown", title "Clinical Plan" and intent
                // "plan" when those properties are absent.
                var carePlanResources = results[4];

                // 3. Map Condition Resources (last 20)
                var conditions = conditionResources
                    .Select(res => new
                    {
                        Id = res.GetProperty("id").GetString(),
                        ClinicalStatus = res.TryGetProperty("clinicalStatus", out var cs) &&
                                         cs.TryGetProperty("coding", out var c1) && c1.GetArrayLength() > 0 &&
                                         c1[0].TryGetProperty("code", out var cCode) ? cCode.GetString() : "unknown",
                        VerificationStatus = res.TryGetProperty("verificationStatus", out var vs) &&
                                             vs.TryGetProperty("coding", out var c2) && c2.GetArrayLength() > 0 &&
                                             c2[0].TryGetProperty("code", out var vCode) ? vCode.GetString() : "unconfirmed",
                        OnsetDate = res.TryGetProperty("onsetDateTime", out var od) ? od.GetString() : null,
                        CodeCoding = res.TryGetProperty("code", out var codeObj) ? codeObj : default
                    })
                    .OrderByDescending(r => r.OnsetDate)
                    .Take(20)
                    .Select(r => new ConditionDto
                    {
                        Id = r.Id,
                        ClinicalStatus = r.ClinicalStatus,
                        Code = r.CodeCoding.ValueKind != JsonValueKind.Undefined && 
                               r.CodeCoding.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0 &&
                               coding[0].TryGetProperty("code", out var ccCode) ? ccCode.GetString() : null,
                        Display = GetCodeDisplay(r.CodeCoding),
                        OnsetDateTime = r.OnsetDate
                    })
                    .ToList();

                // 4. Map Observation Resources (last 30)
                var observations = observationResources
                    .Select(res => new
                    {
                        Id = res.GetProperty("id").GetString(),
                        Code = res.TryGetProperty("code", out var codeObj) ? codeObj : default,
                        Effective = res.TryGetProperty("effectiveDateTime", out var ed) ? ed.GetString() : null,
                        ValueQuantity = res.TryGetProperty("valueQuantity", out var vq) ? vq : default
                    })
                    .OrderByDescending(o => o.Effective)
                    .Take(30)
                    .Select(o => new ObservationDto
                    {
                        Id = o.Id,
                        Code = o.Code.ValueKind != JsonValueKind.Undefined && 
                               o.Code.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0 &&
                               coding[0].TryGetProperty("code", out var ccCode) ? ccCode.GetString() : null,
                        Display = GetCodeDisplay(o.Code),
                        EffectiveDateTime = o.Effective,
                        ValueQuantity = o.ValueQuantity.ValueKind != JsonValueKind.Undefined && o.ValueQuantity.TryGetProperty("value", out var vVal) 
                            ? vVal.GetDouble() : null,
                        ValueUnit = o.ValueQuantity.ValueKind != JsonValueKind.Undefined && o.ValueQuantity.TryGetProperty("unit", out var uVal) 
                            ? uVal.GetString() : null
                    })
                    .ToList();

                // 5. Map Allergy Resources
                var allergies = allergyResources
                    .Select(res => new AllergyDto
                    {
                        Id = res.GetProperty("id").GetString(),
                        ClinicalStatus = res.TryGetProperty("clinicalStatus", out var cs) &&
                                         cs.TryGetProperty("coding", out var c1) && c1.GetArrayLength() > 0 &&
                                         c1[0].TryGetProperty("code", out var cCode) ? cCode.GetString() : "unknown",
                        Substance = res.TryGetProperty("code", out var codeObj) ? GetCodeDisplay(codeObj) : null
                    })
                    .ToList();

                // 6. Map Medication Resources
                var medications = medicationResources
                    .Select(res => new MedicationDto
                    {
                        Id = res.GetProperty("id").GetString(),
                        Status = res.TryGetProperty("status", out var statusProp) ? statusProp.GetString() : "unknown",
                        Medication = res.TryGetProperty("medicationCodeableConcept", out var medConcept) 
                            ? GetCodeDisplay(medConcept) : "Unknown Medication"
                    })
                    .ToList();

                // 7. Map CarePlan Resources
                var carePlans = carePlanResources
                    .Select(res => new CarePlanDto
                    {
                        Id = res.GetProperty("id").GetString(),
                        Status = res.TryGetProperty("status", out var statusProp) ? statusProp.GetString() : "unknown",
                        Title = res.TryGetProperty("title", out var titleProp) ? titleProp.GetString() : "Clinical Plan",
                        Intent = res.TryGetProperty("intent", out var intentProp) ? intentProp.GetString() : "plan"
                    })
                    .ToList();

                // BirthDate is parsed from the FHIR date string, so "1980-05-14" becomes 14 May
                // 1980 at 00:00. A missing or unparsable value gives default(DateTime), 1 January
                // 0001, not null.
                return new PatientChartDto
                {
                    PatientId = patientId,
                    FullName = fullName,
                    Gender = gender,
                    BirthDate = DateTime.TryParse(birthDate, out var parsedBirthDate) ? parsedBirthDate : default,
                    Conditions = conditions,
                    Observations = observations,
                    Allergies = allergies,
                    Medications = medications,
                    CarePlans = carePlans
                };
            }
            catch (Exception ex)
            {
                // Catches JSON shape errors from any mapping step, such as a "name" that is not an
                // array, as well as failures of the Patient read.
                _logger.LogError(ex, "Exception while building dashboard for patient {PatientId}", patientId);
                return null;
            }
        }

        /// <summary>
        /// The create payload comes from the entity's ToFhirPatient, not from the inline object the
        /// update method builds.
        /// </summary>
        public async Task<string?> CreatePatientInMedplumAsync(Patient patient)
        {
            return await CreateResourceInMedplumInternalAsync("Patient", patient.ToFhirPatient());
        }

        public async Task UpdatePatientInMedplumAsync(Patient patient)
        {
            // A patient with no MedplumId is skipped without a log entry, since the PUT needs that
            // id.
            if (string.IsNullOrEmpty(patient.MedplumId)) return;

            // A FHIR update replaces the stored resource with this body, which carries only name,
            // gender, birth date as yyyy-MM-dd and active. Gender is lower-cased ("Female" becomes
            // "female"), and a null Gender throws here before any request.
            var fhirPatient = new
            {
                resourceType = "Patient",
                id = patient.MedplumId,
                name = new[]
                {
                    new
                    {
                        // One name entry with a single given name; a null GivenName serializes as
                        // [null].
                        family = patient.FamilyName,
                        given = new[] { patient.GivenName }
                    }
                },
                gender = patient.Gender.ToLower(),
                birthDate = patient.BirthDate.ToString("yyyy-MM-dd"),
                active = patient.IsActive
            };

            await UpdateResourceInMedplumInternalAsync("Patient", patient.MedplumId, fhirPatient);
        }

        public async Task DeletePatientInMedplumAsync(string medplumId)
        {
            await DeleteResourceInMedplumInternalAsync("Patient", medplumId);
        }

        /// <summary>
        /// Builds new Patient objects from every server Patient, linked to the server only through
        /// MedplumId; a resource that fails to map is logged and left out.
        /// </summary>
        public async Task<List<Patient>> PullAllPatientsFromMedplumAsync()
        {
            var patientResources = await GetMedplumResourcesInternalAsync("Patient");
            var localPatients = new List<Patient>();

            foreach (var res in patientResources)
            {
                try
                {
                    var medplumId = res.GetProperty("id").GetString();
                    var nameElement = res.TryGetProperty("name", out var names) && names.GetArrayLength() > 0 
                        ? names[0] : default;
                    
                    // Missing or null names get the placeholders "Doe" and "John", so pulled
                    // patients always have both name parts.
                    var family = nameElement.ValueKind != JsonValueKind.Undefined && 
                                 nameElement.TryGetProperty("family", out var fam) 
                        ? fam.GetString() ?? "Doe" : "Doe";
                    
                    var given = nameElement.ValueKind != JsonValueKind.Undefined && 
                                nameElement.TryGetProperty("given", out var giv) && giv.GetArrayLength() > 0 
                        ? giv[0].GetString() ?? "John" : "John";
                    
                    // Gender is lower-cased, and "unknown" is used when it is missing or null.
                    var gender = res.TryGetProperty("gender", out var gen) 
                        ? gen.GetString()?.ToLower() ?? "unknown" : "unknown";
                    
                    var birthDateStr = res.TryGetProperty("birthDate", out var bd) 
                        ? bd.GetString() : null;
                    // A missing or unparsable birthDate becomes the time of the pull
                    // (DateTime.UtcNow); "1990-07-02" parses to 2 July 1990.
                    var birthDate = !string.IsNullOrEmpty(birthDateStr) && DateTime.TryParse(birthDateStr, out var bDate) 
                        ? bDate : DateTime.UtcNow;

                    // IsActive is set to true for every pulled patient; the resource's own
                    // "active" flag is not read.
                    localPatients.Add(new Patient
                    {
                        MedplumId = medplumId,
                        FamilyName = family,
                        GivenName = given,
                        Gender = gender,
                        BirthDate = birthDate,
                        IsActive = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Patient resource");
                }
            }

            return localPatients;
        }

        /// <summary>
        /// Arrays are null when their source field is empty. The helper's serializer options keep
        /// null properties, so these appear as JSON null in the payload.
        /// </summary>
        public async Task<string?> CreatePractitionerInMedplumAsync(Practitioner practitioner)
        {
            var fhirPractitioner = new
            {
                resourceType = "Practitioner",
                name = new[]
                {
                    new
                    {
                        family = practitioner.FamilyName,
                        given = new[] { practitioner.GivenName }
                    }
                },
                identifier = !string.IsNullOrEmpty(practitioner.IdentifierValue) ? new[]
                {
                    new { system = Organization.NpiSystem, value = practitioner.IdentifierValue }
                } : null,
                address = !string.IsNullOrEmpty(practitioner.City) || !string.IsNullOrEmpty(practitioner.State) ? new[]
                {
                    new { city = practitioner.City, state = practitioner.State }
                } : null,
                qualification = !string.IsNullOrEmpty(practitioner.QualificationDisplay) ? new[]
                {
                    new
                    {
                        // The qualification carries only text, no coding, and the practitioner
                        // pull reads it back from qualification[0].code.text.
                        code = new
                        {
                            text = practitioner.QualificationDisplay
                        }
                    }
                } : null
            };

            // Returns the new server id, or null on any failure inside the helper.
            return await CreateResourceInMedplumInternalAsync("Practitioner", fhirPractitioner);
        }

        public async Task UpdatePractitionerInMedplumAsync(Practitioner practitioner)
        {
            // Practitioners without a server id are skipped silently, as patients are.
            if (string.IsNullOrEmpty(practitioner.MedplumId)) return;

            // Same shape as the create payload plus id. The pull method reads identifier by
            // Organization.NpiSystem, the first address and the first qualification text, so a
            // change to the shape here needs the same change there.
            var fhirPractitioner = new
            {
                resourceType = "Practitioner",
                id = practitioner.MedplumId,
                name = new[]
                {
                    new
                    {
                        family = practitioner.FamilyName,
                        given = new[] { practitioner.GivenName }
                    }
                },
                identifier = !string.IsNullOrEmpty(practitioner.IdentifierValue) ? new[]
                {
                    new { system = Organization.NpiSystem, value = practitioner.IdentifierValue }
                } : null,
                address = !string.IsNullOrEmpty(practitioner.City) || !string.IsNullOrEmpty(practitioner.State) ? new[]
                {
                    new { city = practitioner.City, state = practitioner.State }
                } : null,
                qualification = !string.IsNullOrEmpty(practitioner.QualificationDisplay) ? new[]
                {
                    new
                    {
                        code = new
                        {
                            text = practitioner.QualificationDisplay
                        }
                    }
                } : null
            };

            await UpdateResourceInMedplumInternalAsync("Practitioner", practitioner.MedplumId, fhirPractitioner);
        }

        public async Task DeletePractitionerInMedplumAsync(string medplumId)
        {
            await DeleteResourceInMedplumInternalAsync("Practitioner", medplumId);
        }

        /// <summary>
        /// Maps every server Practitioner to a new local Practitioner; one that fails to map is
        /// logged and left out.
        /// </summary>
        public async Task<List<Practitioner>> PullAllPractitionersFromMedplumAsync()
        {
            var practitionerResources = await GetMedplumResourcesInternalAsync("Practitioner");
            var localPractitioners = new List<Practitioner>();

            foreach (var res in practitionerResources)
            {
                try
                {
                    var medplumId = res.GetProperty("id").GetString();
                    var nameElement = res.TryGetProperty("name", out var names) && names.GetArrayLength() > 0 
                        ? names[0] : default;
                    
                    // Missing or null names fall back to "Smith" and "Jane".
                    var family = nameElement.ValueKind != JsonValueKind.Undefined && 
                                 nameElement.TryGetProperty("family", out var fam) 
                        ? fam.GetString() ?? "Smith" : "Smith";
                    
                    var given = nameElement.ValueKind != JsonValueKind.Undefined && 
                                nameElement.TryGetProperty("given", out var giv) && giv.GetArrayLength() > 0 
                        ? giv[0].GetString() ?? "Jane" : "Jane";

                    // Only an identifier whose system equals Organization.NpiSystem is taken, and
                    // the first match wins; other identifiers are ignored.
                    string? npiNumber = null;
                    if (res.TryGetProperty("identifier", out var identifiers) && identifiers.GetArrayLength() > 0)
                    {
                        foreach (var id in identifiers.EnumerateArray())
                        {
                            if (id.TryGetProperty("system", out var sys) && 
                                    sys.GetString() == Organization.NpiSystem &&
                                id.TryGetProperty("value", out var val))
                            {
                                npiNumber = val.GetString();
                                break;
                            }
                        }
                    }

                    string? city = null;
                    string? state = null;
                    // Only the first address is read, and only its city and state; missing parts
                    // become empty strings below.
                    if (res.TryGetProperty("address", out var addrs) && addrs.GetArrayLength() > 0)
                    {
                        var addr = addrs[0];
                        if (addr.TryGetProperty("city", out var cityProp)) city = cityProp.GetString();
                        if (addr.TryGetProperty("state", out var stateProp)) state = stateProp.GetString();
                    }

                    // Specialty is qualification[0].code.text; a coded qualification without text
                    // gives null.
                    string? specialty = null;
                    if (res.TryGetProperty("qualification", out var quals) && quals.GetArrayLength() > 0)
                    {
                        var qual = quals[0];
                        if (qual.TryGetProperty("code", out var code))
                        {
                            if (code.TryGetProperty("text", out var txt)) specialty = txt.GetString();
                        }
                    }

                    // A missing identifier, city or state becomes an empty string rather than
                    // null, QualificationDisplay can stay null, and IsActive is true regardless of
                    // the server.
                    localPractitioners.Add(new Practitioner
                    {
                        MedplumId = medplumId,
                        FamilyName = family,
                        GivenName = given,
                        IdentifierValue = npiNumber ?? string.Empty,
                        City = city ?? string.Empty,
                        State = state ?? string.Empty,
                        QualificationDisplay = specialty,
                        IsActive = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Practitioner resource");
                }
            }

            return localPractitioners;
        }

        public async Task<string?> CreateConditionInMedplumAsync(Condition condition)
        {
            // The subject reference is built from the Patient navigation's MedplumId, so that
            // patient has to be loaded and already pushed for the reference to name a server
            // patient.
            var fhirCondition = new
            {
                resourceType = "Condition",
                subject = new { reference = $"Patient/{condition.Patient?.MedplumId}" },
                clinicalStatus = new
                {
                    coding = new[]
                    {
                        new
                        {
                            // A null ClinicalStatus is sent as "active" in the condition-clinical
                            // code system.
                            system = "http://terminology.hl7.org/CodeSystem/condition-clinical",
                            code = condition.ClinicalStatus ?? "active"
                        }
                    }
                },
                code = new
                {
                    coding = new[]
                    {
                        new
                        {
                            // IdentifierSystem is reused as the coding system and defaults to the
                            // ICD-10-CM URI when null. Display fills both the coding display and
                            // the concept text, and a missing OnsetDate sends the current UTC
                            // time.
                            system = condition.IdentifierSystem ?? "http://hl7.org/fhir/sid/icd-10-cm",
                            code = condition.Code,
                            display = condition.Display
                        }
                    },
                    text = condition.Display
                },
                onsetDateTime = condition.OnsetDate?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
            };

            return await CreateResourceInMedplumInternalAsync("Condition", fhirCondition);
        }

        public async Task UpdateConditionInMedplumAsync(Condition condition)
        {
            // Skipped without a log entry when the condition has no server id.
            if (string.IsNullOrEmpty(condition.MedplumId)) return;

            // Same payload as create plus id. A FHIR update replaces the stored resource, so any
            // field left out here is removed from the server copy.
            var fhirCondition = new
            {
                resourceType = "Condition",
                id = condition.MedplumId,
                subject = new { reference = $"Patient/{condition.Patient?.MedplumId}" },
                clinicalStatus = new
                {
                    coding = new[]
                    {
                        new
                        {
                            system = "http://terminology.hl7.org/CodeSystem/condition-clinical",
                            code = condition.ClinicalStatus ?? "active"
                        }
                    }
                },
                code = new
                {
                    coding = new[]
                    {
                        new
                        {
                            // The condition pull stores the coding system in IdentifierSystem, so
                            // a pulled condition keeps its original code system when it is
                            // updated.
                            system = condition.IdentifierSystem ?? "http://hl7.org/fhir/sid/icd-10-cm",
                            code = condition.Code,
                            display = condition.Display
                        }
                    },
                    text = condition.Display
                },
                onsetDateTime = condition.OnsetDate?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
            };

            await UpdateResourceInMedplumInternalAsync("Condition", condition.MedplumId, fhirCondition);
        }

        public async Task DeleteConditionInMedplumAsync(string medplumId)
        {
            await DeleteResourceInMedplumInternalAsync("Condition", medplumId);
        }

        /// <summary>
        /// Maps every server Condition into a new local Condition. These objects carry no
        /// PatientId, so the patient link is not restored from "subject".
        /// </summary>
        public async Task<List<Condition>> PullAllConditionsFromMedplumAsync()
        {
            var conditionResources = await GetMedplumResourcesInternalAsync("Condition");
            var localConditions = new List<Condition>();

            foreach (var res in conditionResources)
            {
                try
                {
                    var medplumId = res.GetProperty("id").GetString();
                    
                    // Parse Clinical Status
                    var clinicalStatus = "active";
                    // Takes clinicalStatus.coding[0].code, such as "resolved"; any missing piece
                    // or a null code gives "active".
                    if (res.TryGetProperty("clinicalStatus", out var cs) && 
                        cs.TryGetProperty("coding", out var c1) && c1.GetArrayLength() > 0 && 
                        c1[0].TryGetProperty("code", out var code))
                    {
                        clinicalStatus = code.GetString() ?? "active";
                    }

                    // Parse Code
                    string? codeStr = null;
                    // Display follows the same precedence as GetCodeDisplay (text, then the first
                    // coding's display), while code and system always come from coding[0].
                    string? display = null;
                    string? sys = null;

                    if (res.TryGetProperty("code", out var codeObj))
                    {
                        if (codeObj.TryGetProperty("text", out var textProp)) display = textProp.GetString();

                        if (codeObj.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0)
                        {
                            var activeCoding = coding[0];
                            if (activeCoding.TryGetProperty("code", out var cCode)) codeStr = cCode.GetString();
                            // The system is stored in IdentifierSystem, which create and update
                            // send back as the coding system.
                            if (activeCoding.TryGetProperty("system", out var cSys)) sys = cSys.GetString();
                            if (string.IsNullOrEmpty(display) && activeCoding.TryGetProperty("display", out var dProp)) 
                                display = dProp.GetString();
                        }
                    }

                    // Parse Onset
                    DateTime onsetLocal = DateTime.UtcNow;
                    // DateTime.TryParse turns a value with an offset, such as
                    // "2024-01-05T10:00:00Z", into machine local time, and that DateTime then
                    // becomes a DateTimeOffset with the local offset. A missing or unparsable
                    // onset becomes the pull time.
                    if (res.TryGetProperty("onsetDateTime", out var onset))
                    {
                        var onsetStr = onset.GetString();
                        if (!string.IsNullOrEmpty(onsetStr) && DateTime.TryParse(onsetStr, out var oDate))
                        {
                            onsetLocal = oDate;
                        }
                    }

                    // OnsetDate is the only time field set; OnsetDateTime and RecordedDate keep
                    // their defaults, and IsActive is true.
                    localConditions.Add(new Condition
                    {
                        MedplumId = medplumId,
                        ClinicalStatus = clinicalStatus,
                        Code = codeStr,
                        Display = display,
                        IdentifierSystem = sys,
                        OnsetDate = onsetLocal,
                        IsActive = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Condition resource");
                }
            }

            return localConditions;
        }

        /// <summary>
        /// Same pattern as conditions: code and display come from "code" and the time from
        /// effectiveDateTime, while valueQuantity, category and subject are not read back.
        /// </summary>
        public async Task<List<Observation>> PullAllObservationsFromMedplumAsync()
        {
            var observationResources = await GetMedplumResourcesInternalAsync("Observation");
            var localObservations = new List<Observation>();

            foreach (var res in observationResources)
            {
                try
                {
                    var medplumId = res.GetProperty("id").GetString();
                    
                    string? codeStr = null;
                    string? display = null;

                    if (res.TryGetProperty("code", out var codeObj))
                    {
                        if (codeObj.TryGetProperty("text", out var textProp)) display = textProp.GetString();

                        if (codeObj.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0)
                        {
                            var activeCoding = coding[0];
                            if (activeCoding.TryGetProperty("code", out var cCode)) codeStr = cCode.GetString();
                            if (string.IsNullOrEmpty(display) && activeCoding.TryGetProperty("display", out var dProp)) 
                                display = dProp.GetString();
                        }
                    }

                    // A missing or unparsable effectiveDateTime becomes the pull time, with the
                    // same local-time conversion as condition onsets.
                    DateTime effectiveLocal = DateTime.UtcNow;
                    if (res.TryGetProperty("effectiveDateTime", out var eff))
                    {
                        var effStr = eff.GetString();
                        if (!string.IsNullOrEmpty(effStr) && DateTime.TryParse(effStr, out var eDate))
                        {
                            effectiveLocal = eDate;
                        }
                    }

                    localObservations.Add(new Observation
                    {
                        MedplumId = medplumId,
                        Code = codeStr,
                        Display = display,
                        EffectiveDate = effectiveLocal,
                        IsActive = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Observation resource");
                }
            }

            return localObservations;
        }

        public async Task<string?> CreateObservationInMedplumAsync(Observation observation)
        {
            // Status is always sent as "final", and the subject reference needs the Patient
            // navigation loaded with its MedplumId.
            var fhirObservation = new
            {
                resourceType = "Observation",
                subject = new { reference = $"Patient/{observation.Patient?.MedplumId}" },
                status = "final",
                category = !string.IsNullOrEmpty(observation.CategoryCode) ? new[]
                {
                    new
                    {
                        // The category array is sent only when CategoryCode is set; otherwise it
                        // serializes as JSON null.
                        coding = new[]
                        {
                            new
                            {
                                system = "http://terminology.hl7.org/CodeSystem/observation-category",
                                code = observation.CategoryCode,
                                display = observation.CategoryDisplay
                            }
                        }
                    }
                } : null,
                code = new
                {
                    coding = new[]
                    {
                        new
                        {
                            // The code is always labeled LOINC, whatever Code holds. valueQuantity
                            // below is sent only when Value is set, with ValueUnit as both the
                            // unit and the UCUM code, and a null EffectiveDate sends null.
                            system = "http://loinc.org",
                            code = observation.Code,
                            display = observation.Display
                        }
                    },
                    text = observation.Display
                },
                effectiveDateTime = observation.EffectiveDate?.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                valueQuantity = observation.Value.HasValue ? new
                {
                    value = observation.Value.Value,
                    unit = observation.ValueUnit,
                    system = "http://unitsofmeasure.org",
                    code = observation.ValueUnit
                } : null
            };

            return await CreateResourceInMedplumInternalAsync("Observation", fhirObservation);
        }

        public async Task UpdateObservationInMedplumAsync(Observation observation)
        {
            // Skipped without a log entry when the observation has no server id.
            if (string.IsNullOrEmpty(observation.MedplumId)) return;

            // Same body as create plus id, so the PUT removes from the server copy any field left
            // out here.
            var fhirObservation = new
            {
                resourceType = "Observation",
                id = observation.MedplumId,
                subject = new { reference = $"Patient/{observation.Patient?.MedplumId}" },
                status = "final",
                category = !string.IsNullOrEmpty(observation.CategoryCode) ? new[]
                {
                    new
                    {
                        coding = new[]
                        {
                            new
                            {
                                system = "http://terminology.hl7.org/CodeSystem/observation-category",
                                code = observation.CategoryCode,
                                display = observation.CategoryDisplay
                            }
                        }
                    }
                } : null,
                code = new
                {
                    coding = new[]
                    {
                        new
                        {
                            system = "http://loinc.org",
                            code = observation.Code,
                            display = observation.Display
                        }
                    },
                    text = observation.Display
                },
                effectiveDateTime = observation.EffectiveDate?.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                valueQuantity = observation.Value.HasValue ? new
                {
                    value = observation.Value.Value,
                    unit = observation.ValueUnit,
                    system = "http://unitsofmeasure.org",
                    code = observation.ValueUnit
                } : null
            };

            await UpdateResourceInMedplumInternalAsync("Observation", observation.MedplumId, fhirObservation);
        }

        public async Task DeleteObservationInMedplumAsync(string medplumId)
        {
            await DeleteResourceInMedplumInternalAsync("Observation", medplumId);
        }

        /// <summary>
        /// Maps server Organizations to new local Organizations, with the name defaulting to
        /// "Unknown"; a resource that fails to map is logged and left out.
        /// </summary>
        public async Task<List<Organization>> PullAllOrganizationsFromMedplumAsync()
        {
            var orgResources = await GetMedplumResourcesInternalAsync("Organization");
            var localOrgs = new List<Organization>();

            foreach (var res in orgResources)
            {
                try
                {
                    var medplumId = res.GetProperty("id").GetString();
                    var name = res.TryGetProperty("name", out var nProp) ? nProp.GetString() : "Unknown";
                    
                    // Same identifier rule as practitioners: the first identifier whose system is
                    // Organization.NpiSystem.
                    string? npiNumber = null;
                    if (res.TryGetProperty("identifier", out var identifiers) && identifiers.GetArrayLength() > 0)
                    {
                        foreach (var id in identifiers.EnumerateArray())
                        {
                            if (id.TryGetProperty("system", out var sys) && 
                                sys.GetString() == Organization.NpiSystem &&
                                id.TryGetProperty("value", out var val))
                            {
                                npiNumber = val.GetString();
                                break;
                            }
                        }
                    }

                    string? line = null, city = null, state = null, postalCode = null;
                    if (res.TryGetProperty("address", out var addrs) && addrs.GetArrayLength() > 0)
                    {
                        var addr = addrs[0];
                        // Only the first address and its first line are used.
                        if (addr.TryGetProperty("line", out var l) && l.GetArrayLength() > 0) line = l[0].GetString();
                        if (addr.TryGetProperty("city", out var cityProp)) city = cityProp.GetString();
                        if (addr.TryGetProperty("state", out var stateProp)) state = stateProp.GetString();
                        if (addr.TryGetProperty("postalCode", out var postalProp)) postalCode = postalProp.GetString();
                    }

                    string? phone = null;
                    if (res.TryGetProperty("telecom", out var telecoms) && telecoms.GetArrayLength() > 0)
                    {
                        foreach (var tc in telecoms.EnumerateArray())
                        {
                            // The first telecom with system "phone" wins, and email, fax and other
                            // entries are skipped.
                            if (tc.TryGetProperty("system", out var sys) && sys.GetString() == "phone" &&
                                tc.TryGetProperty("value", out var val))
                            {
                                phone = val.GetString();
                                break;
                            }
                        }
                    }

                    // Value holds the phone number, the same field create and update send as
                    // telecom; missing parts become empty strings.
                    localOrgs.Add(new Organization
                    {
                        MedplumId = medplumId,
                        Name = name ?? "Unknown",
                        Identifier = npiNumber ?? string.Empty,
                        Value = phone ?? string.Empty,
                        Line = line ?? string.Empty,
                        City = city ?? string.Empty,
                        State = state ?? string.Empty,
                        PostalCode = postalCode ?? string.Empty,
                        IsActive = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to map Medplum Organization resource");
                }
            }

            return localOrgs;
        }

        public async Task<string?> CreateOrganizationInMedplumAsync(Organization organization)
        {
            // identifier and telecom appear only when their source field is set, while the address
            // entry is always sent, even when every part is empty.
            var fhirOrg = new
            {
                resourceType = "Organization",
                name = organization.Name,
                identifier = !string.IsNullOrEmpty(organization.Identifier) ? new[]
                {
                    new { system = Organization.NpiSystem, value = organization.Identifier }
                } : null,
                telecom = !string.IsNullOrEmpty(organization.Value) ? new[]
                {
                    new { system = "phone", value = organization.Value }
                } : null,
                address = new[]
                {
                    new
                    {
                        // A single line is wrapped in an array because FHIR address.line is a
                        // list; an empty Line sends null.
                        line = !string.IsNullOrEmpty(organization.Line) ? new[] { organization.Line } : null,
                        city = organization.City,
                        state = organization.State,
                        postalCode = organization.PostalCode
                    }
                }
            };

            return await CreateResourceInMedplumInternalAsync("Organization", fhirOrg);
        }

        public async Task UpdateOrganizationInMedplumAsync(Organization organization)
        {
            // Skipped without a log entry when the organization has no server id.
            if (string.IsNullOrEmpty(organization.MedplumId)) return;

            // Mirrors the create body plus id; the pull reads back only the first address line,
            // the phone telecom and the Organization.NpiSystem identifier.
            var fhirOrg = new
            {
                resourceType = "Organization",
                id = organization.MedplumId,
                name = organization.Name,
                identifier = !string.IsNullOrEmpty(organization.Identifier) ? new[]
                {
                    new { system = Organization.NpiSystem, value = organization.Identifier }
                } : null,
                telecom = !string.IsNullOrEmpty(organization.Value) ? new[]
                {
                    new { system = "phone", value = organization.Value }
                } : null,
                address = new[]
                {
                    new
                    {
                        line = !string.IsNullOrEmpty(organization.Line) ? new[] { organization.Line } : null,
                        city = organization.City,
                        state = organization.State,
                        postalCode = organization.PostalCode
                    }
                }
            };

            await UpdateResourceInMedplumInternalAsync("Organization", organization.MedplumId, fhirOrg);
        }

        public async Task DeleteOrganizationInMedplumAsync(string medplumId)
        {
            await DeleteResourceInMedplumInternalAsync("Organization", medplumId);
        }
    }
}
