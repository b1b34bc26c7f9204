/*
 * Keeps local patients, practitioners, organizations, conditions and observations in step with a
 * FHIR server, using one shared HttpClient, anonymous-object payloads for POST and PUT, and
 * JsonElement reads of the responses. GetMedplumTokenAsync stores a bearer token.
 * GetCurrentHumanUserAsync writes that token into the client's default Authorization header and
 * caches the profile reference that pulled records use as RecordedBy. The paged reads follow each
 * bundle's next link through the FhirBundle wrapper until no link remains or a page is empty,
 * while the practitioner, patient and organization pulls read a single response. Create methods
 * return the new id, or null when the server rejects the request; updates and deletes differ in
 * whether they log, swallow or rethrow failures.
 */
using TalriTor.API.Data.Repositories.Interfaces;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace TalriTor.API.Services
{
    public partial class LiveMedplumFhirService : IMedplumFhirService
    {
        /// <summary>
        /// Logs in only while no token is held. The string GetMedplumTokenAsync returns is
        /// discarded because that method also stores it. A failed login leaves the field empty, so
        /// the next call tries again.
        /// </summary>
        public async Task InitializeTokenAsync()
        {
            if (string.IsNullOrEmpty(_medplumAccessToken))
                await GetMedplumTokenAsync();
        }

        /// <summary>
        /// Walks every Patient page, 100 per request. Example: 250 patients arrive as pages of 100,
        /// 100 and 50; the last bundle has no next link, so the loop ends with currentPage at 4 and
        /// the summary reports pages=3, count=250.
        /// </summary>
        public async Task<List<PatientSummaryDto>> GetPatientListAsync()
        {
            string url = $"{_baseUrl}Patient?_count=100";

            var allPatients = new List<PatientSummaryDto>();
            int currentPage = 1;

            // url becomes null only when GetNextLink finds no next relation, which is the normal
            // way out of the loop.
            while (url != null)
            {
                var bundle = await GetFhirBundleAsync(url);

                // An empty page ends paging even if a next link exists. It does so before
                // currentPage is incremented, so an empty first page reports pages=0.
                if (!bundle.EnumerateEntries().Any())
                {
                    break;
                }

                var pagePatients = new List<PatientSummaryDto>();

                foreach (var entry in bundle.EnumerateEntries())
                {
                    // Entries without a resource or without an id are skipped and are left out of
                    // the page count.
                    if (!entry.TryGetProperty("resource", out var res))
                        continue;

                    if (!res.TryGetProperty("id", out var id))
                        continue;

                    // Each resource goes to AppendPatientSummary with both placeholder texts; a
                    // JSON null id becomes an empty string.
                    AppendPatientSummary(
                        pagePatients,
                        id.GetString() ?? string.Empty,
                        res,
                        "MRN not in Medplum scope",
                        "Unknown Medplum user");
                }

                allPatients.AddRange(pagePatients);

                // The next link is read before logging so the log line can show whether another
                // page follows.
                url = bundle.GetNextLink();

                Console.WriteLine(
                    $"Patient page {currentPage}: pageCount={pagePatients.Count}, " +
                    $"cumulativeCount={allPatients.Count}, next={(url == null ? "null" : "present")}");

                currentPage++;
                // Called once per page with that page's count of patients that had an id.
                CheckRateLimit(pagePatients.Count);
            }

            Console.WriteLine($"Patient pagination summary: pages={currentPage - 1}, count={allPatients.Count}");
            return allPatients;
        }

        /// <summary>
        /// Builds the chart from three sequential, fully paged fetches. Conditions and Observations
        /// are filtered by subject={patientId}, while AuditEvent is requested with no patient
        /// filter, so AuditLogs holds every audit event the server returns.
        /// </summary>
        public async Task<PatientChartDto> GetPatientChartAsync(string patientId)
        {
            var conditions = await GetMedplumResourcesAsync("Condition", patientId);
            var observations = await GetMedplumResourcesAsync("Observation", patientId);
            var auditLogs = await GetMedplumResourcesAsync("AuditEvent");

            return new PatientChartDto { Conditions = conditions, Observations = observations, AuditLogs = auditLogs };
        }

        /// <summary>
        /// Logs in with the client credentials plus email and password, then takes one of two
        /// routes. A response carrying accessToken is used directly, and a response carrying a code
        /// is exchanged at oauth2/token. Each stored token clears _cachedHumanUser, so the next
        /// GetCurrentHumanUserAsync asks the server again. A non-success status, a missing field, a
        /// blank code or an exception yields null and leaves the earlier token unchanged.
        /// </summary>
        private async Task<string?> GetMedplumTokenAsync()
        {
            try
            {
                var request = new MedplumLoginRequest
                {
                    ClientId = _clientId, ClientSecret = _clientSecret, Email = _email,
                    Password = _password, Scope = "openid profile email"
                };

                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}auth/login", request);
                if (!response.IsSuccessStatusCode) return null;

                var json = await response.Content.ReadFromJsonAsync<JsonElement>();

                if (json.TryGetProperty("accessToken", out var accessToken))
                {
                    _medplumAccessToken = accessToken.GetString();
                    _cachedHumanUser = null;
                    return _medplumAccessToken;
                }

                // A login response with neither accessToken nor code cannot be turned into a
                // token.
                if (!json.TryGetProperty("code", out var codeElement))
                    return null;

                var code = codeElement.GetString();
                if (string.IsNullOrWhiteSpace(code)) return null;

                // The exchange is form-encoded, as an OAuth 2.0 token endpoint expects. It repeats
                // the client credentials and scope from the login request along with the returned
                // code.
                var exchangeResponse = await _httpClient.PostAsync($"{_baseUrl}oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["client_id"] = _clientId,
                    ["client_secret"] = _clientSecret,
                    ["redirect_uri"] = "http://localhost:8080/auth-complete",
                    ["code"] = code,
                    ["scope"] = "openid profile email"
                }));

                if (!exchangeResponse.IsSuccessStatusCode) return null;

                var exchangeJson = await exchangeResponse.Content.ReadFromJsonAsync<JsonElement>();
                // The exchange response names the field in snake_case access_token, unlike the
                // camelCase accessToken checked on the login response; if it is missing, the
                // result is null.
                if (!exchangeJson.TryGetProperty("access_token", out var exchangedAccessToken)) return null;
                _medplumAccessToken = exchangedAccessToken.GetString();
                _cachedHumanUser = null;
                return _medplumAccessToken;
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the profile.reference string of the logged-in user and caches it until a new
        /// token is stored. A failure, a non-success status or a missing reference also caches
        /// "Unknown Medplum user", so later calls return that text with no request until a new
        /// login clears the cache.
        /// </summary>
        private async Task<string> GetCurrentHumanUserAsync()
        {
            if (_cachedHumanUser != null)
                return _cachedHumanUser;

            try
            {
                // The header is removed before it is added because HttpHeaders.Add appends rather
                // than replaces; without the removal a second lookup would leave two Authorization
                // values. The change is to the shared client, so later requests through
                // _httpClient carry this token.
                _httpClient.DefaultRequestHeaders.Remove("Authorization");
                _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {_medplumAccessToken}");

                var response = await _httpClient.GetAsync($"{_baseUrl}auth/me");
                if (response.IsSuccessStatusCode)
                {
                    var meJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                    if (meJson.TryGetProperty("profile", out var profile)
                        && profile.TryGetProperty("reference", out var refNode))
                    {
                        var reference = refNode.GetString();
                        if (!string.IsNullOrEmpty(reference))
                        {
                            _cachedHumanUser = reference;
                            return _cachedHumanUser;
                        }
                    }

                    // A success response with no non-empty profile.reference still caches the
                    // fallback text.
                    _cachedHumanUser = "Unknown Medplum user";
                    return _cachedHumanUser;
                }
            }
            catch { }

            _cachedHumanUser = "Unknown Medplum user";
            return _cachedHumanUser;
        }

        /// <summary>
        /// Posts a new Patient and returns the id the server assigns. It returns null when the
        /// server rejects the payload (the error body is logged) or when any exception occurs.
        /// </summary>
        public async Task<string?> CreatePatientInMedplumAsync(Patient patient)
        {
            try
            {
                // For a Guid id, "N" formatting gives 32 hex digits without hyphens, and the first
                // 8 are upper-cased, so an id beginning 3f2a9c1e yields CIPRO-3F2A9C1E.
                string localMrn = $"CIPRO-{patient.Id.ToString("N").Substring(0, 8).ToUpper()}";
                // The birth date is a calendar date, so it is sent as stored, with no time-zone
                // shift: 2000-05-10 00:00 gives "2000-05-10" whatever the server's zone.
                string safeDob = patient.DateOfBirth.ToString("yyyy-MM-dd");

                var medplumPayload = new
                {
                    resourceType = "Patient",
                    identifier = new[]
                    {
                        new
                        {
                            // The @ only marks a verbatim identifier; the serialized JSON property
                            // is still named system.
                            use = "official",
                            @system = _mrnSystem,
                            value = localMrn
                        }
                    },
                    name = new[] { new { family = patient.LastName, given = new[] { patient.FirstName } } },
                    birthDate = safeDob,
                    gender = patient.Gender
                };

                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}fhir/R4/Patient", medplumPayload);
                if (!response.IsSuccessStatusCode)
                {
                    var medplumError = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Patient payload. Status={response.StatusCode}, Body={medplumError}");
                    return null;
                }

                var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                // GetJsonProperty gives null when the response has no id, and the method then
                // returns null.
                return GetJsonProperty(responseJson, "id")?.GetString();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Medplum CREATE Error (Patient): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sends only observations whose Status is not exactly Normal, Final, normal or final; a
        /// status such as NORMAL still passes the filter. A null Observations collection behaves
        /// like an empty one.
        /// </summary>
        public async Task UpdatePatientInMedplumAsync(Patient patient)
        {
            // Only process abnormal observations (not Normal status)
            var abnormalObservations = patient.Observations?.Where(o => o.Status != "Normal" && o.Status != "Final" && o.Status != "normal" && o.Status != "final").ToList();

            if (abnormalObservations == null || !abnormalObservations.Any())
            {
                // ZERO TRAFFIC - no API calls needed
                return;
            }

            // Sync ONLY abnormal observations to Medplum
            foreach (var obs in abnormalObservations)
            {
                // Each observation is awaited in turn, so requests never overlap. Any exception
                // other than HttpRequestException stops the rest of the list.
                await UpdateObservationInMedplumAsync(obs);
            }
        }

        /// <summary>
        /// Uses POST when the observation has no ExternalMedplumId and PUT to Observation/{id}
        /// otherwise. A created id is written back onto the passed object, so the caller sees it
        /// after the await. Rejections are logged, not thrown. Only HttpRequestException is caught,
        /// so errors such as malformed response JSON reach the caller.
        /// </summary>
        public async Task UpdateObservationInMedplumAsync(Observation observation)
        {
            try
            {
                // ToUniversalTime treats an Unspecified DateTime as local, so 10:00 on a server at
                // UTC+2 becomes 08:00Z. Utc and Local values are sent unchanged, and a missing
                // value becomes the current UTC time. Value is parsed with the current culture,
                // and text that does not parse, such as "positive", is sent as 0.0.
                var medplumObsPayload = new
                {
                    resourceType = "Observation",
                    status = observation.Status,
                    code = new { text = observation.Code },
                    subject = new { reference = $"Patient/{observation.PatientId}" },
                    effectiveDateTime = (observation.EffectiveDateTime?.Kind == DateTimeKind.Unspecified
                        ? observation.EffectiveDateTime.Value.ToUniversalTime()
                        : (observation.EffectiveDateTime ?? DateTime.UtcNow)),
                    valueQuantity = new
                    {
                        value = double.TryParse(observation.Value, out var val) ? val : 0.0,
                        unit = observation.Unit
                    }
                };

                if (string.IsNullOrEmpty(observation.ExternalMedplumId))
                {
                    var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}Observation", medplumObsPayload);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                        if (responseJson.TryGetProperty("id", out var resultId))
                        {
                            observation.ExternalMedplumId = resultId.GetString();
                        }
                    }
                    else
                    {
                        var medplumError = await response.Content.ReadAsStringAsync();
                        Console.WriteLine($"Medplum rejected Observation payload. Status={response.StatusCode}, Body={medplumError}");
                    }
                }
                else
                {
                    var putResponse = await _httpClient.PutAsJsonAsync($"{_baseUrl}Observation/{observation.ExternalMedplumId}", medplumObsPayload);
                    if (!putResponse.IsSuccessStatusCode)
                    {
                        var responseBody = await putResponse.Content.ReadAsStringAsync();
                        Console.WriteLine($"Medplum rejected Observation payload. Status={putResponse.StatusCode}, Body={responseBody}");
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                Console.WriteLine($"Medplum Connectivity Warning (Observation/Update): {httpEx.Message}");
            }
        }

        /// <summary>
        /// An empty id sends nothing and success is logged. A non-success status ends silently, and
        /// an exception is logged and swallowed.
        /// </summary>
        public async Task DeletePatientInMedplumAsync(string medplumId)
        {
            if (string.IsNullOrEmpty(medplumId)) return;
            try
            {
                var response = await _httpClient.DeleteAsync($"{_baseUrl}Patient/{medplumId}");
                if (response.IsSuccessStatusCode) Console.WriteLine($"Successfully DELETED FHIR Patient ID {medplumId} from Medplum.");
            }
            catch (Exception ex) { Console.WriteLine($"Medplum DELETE Error (Patient): {ex.Message}"); }
        }

        /// <summary>
        /// Posts a Practitioner and returns its id, or null on a rejected status or any exception,
        /// with nothing logged. An empty or null QualificationNumber becomes Default-Qual, and a
        /// null phone or email gets a fixed sample value. An empty phone or email string is sent as
        /// empty, because ?? only tests for null.
        /// </summary>
        public async Task<string?> CreatePractitionerInMedplumAsync(Practitioner practitioner)
        {
            try
            {
                var medplumPayload = new
                {
                    resourceType = "Practitioner",
                    identifier = new[] { new { system = _providerIdSystem, value = practitioner.RegistrationNumber } },
                    name = new[] { new { family = practitioner.LastName, given = new[] { practitioner.FirstName } } },
                    qualification = new[] { new { code = new { text = string.IsNullOrEmpty(practitioner.QualificationNumber) ? "Default-Qual" : practitioner.QualificationNumber } } },
                    telecom = new[]
                    {
                        new { system = "phone", value = practitioner.PhoneNumber ?? "123-456-7890", use = "work" },
                        new { system = "email", value = practitioner.EmailAddress ?? "default@provider.example", use = "work" }
                    }
                };

                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}fhir/R4/Practitioner", medplumPayload);
                if (!response.IsSuccessStatusCode) return null;

                var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                return GetJsonProperty(responseJson, "id")?.GetString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Sends the create payload plus an id that matches the URL, and skips records with no
        /// ExternalMedplumId without a request. A rejected status is only logged; exceptions reach
        /// the caller.
        /// </summary>
        public async Task UpdatePractitionerInMedplumAsync(Practitioner practitioner)
        {
            if (string.IsNullOrEmpty(practitioner.ExternalMedplumId)) return;
            try
            {
                var medplumPayload = new
                {
                    resourceType = "Practitioner",
                    id = practitioner.ExternalMedplumId,
                    identifier = new[] { new { system = _providerIdSystem, value = practitioner.RegistrationNumber } },
                    name = new[] { new { family = practitioner.LastName, given = new[] { practitioner.FirstName } } },
                    qualification = new[] { new { code = new { text = string.IsNullOrEmpty(practitioner.QualificationNumber) ? "Default-Qual" : practitioner.QualificationNumber } } },
                    telecom = new[]
                    {
                        new { system = "phone", value = practitioner.PhoneNumber ?? "123-456-7890", use = "work" },
                        new { system = "email", value = practitioner.EmailAddress ?? "default@provider.example", use = "work" }
                    }
                };

                var putResponse = await _httpClient.PutAsJsonAsync($"{_baseUrl}Practitioner/{practitioner.ExternalMedplumId}", medplumPayload);
                if (!putResponse.IsSuccessStatusCode)
                {
                    var responseBody = await putResponse.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Practitioner payload. Status={putResponse.StatusCode}, Body={responseBody}");
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Exceptions from DeleteAsync reach the caller, unlike the patient and observation
        /// deletes, which catch and log them. The response status is not examined.
        /// </summary>
        public async Task DeletePractitionerInMedplumAsync(string medplumId)
        {
            if (string.IsNullOrEmpty(medplumId)) return;
            var response = await _httpClient.DeleteAsync($"{_baseUrl}Practitioner/{medplumId}");
        }

        /// <summary>
        /// Reads a single Practitioner response with no _count and no next-link paging, so only
        /// that bundle's entries are converted. Names come from the first name entry, defaulting to
        /// Medplum and Provider. The registration number uses the first six id characters: id
        /// a1b2c3d4e5 gives Medplum-a1b2c3. An id shorter than six characters throws in Substring,
        /// and the catch then returns the practitioners gathered so far.
        /// </summary>
        public async Task<List<Practitioner>> PullAllPractitionersFromMedplumAsync()
        {
            var pulledPractitioners = new List<Practitioner>();
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}Practitioner");
                if (!response.IsSuccessStatusCode) return pulledPractitioners;

                var bundle = await response.Content.ReadFromJsonAsync<JsonElement>();
                if (!bundle.TryGetProperty("entry", out var entries)) return pulledPractitioners;

                foreach (var entry in entries.EnumerateArray())
                {
                    if (!entry.TryGetProperty("resource", out var res)) continue;
                    if (!res.TryGetProperty("id", out var id)) continue;

                    var firstName = "Medplum"; var lastName = "Provider";
                    if (res.TryGetProperty("name", out var nameArray) && nameArray.GetArrayLength() > 0)
                    {
                        var n = nameArray[0];
                        if (n.TryGetProperty("given", out var g) && g.GetArrayLength() > 0) firstName = g[0].GetString() ?? "Medplum";
                        if (n.TryGetProperty("family", out var f)) lastName = f.GetString() ?? "Provider";
                    }

                    pulledPractitioners.Add(new Practitioner
                    {
                        ExternalMedplumId = id.GetString() ?? string.Empty,
                        FirstName = firstName, LastName = lastName,
                        RegistrationNumber = $"Medplum-{id.GetString()?.Substring(0, 6)}",
                        QualificationNumber = "Medplum-Sync"
                    });
                }
                // Receives the number of practitioners converted from this one response.
                CheckRateLimit(pulledPractitioners.Count);
                return pulledPractitioners;
            }
            catch { return pulledPractitioners; }
        }

        /// <summary>
        /// Reads a single Patient response without paging and passes each resource that has an id
        /// to BuildPatientFromJson, keeping only non-null results. The last argument is the current
        /// local year, then -MD-, then the id's first eight characters: id abcdef1234 gives
        /// &lt;year&gt;-MD-abcdef12. Unlike the other pulls, exceptions are rethrown instead of
        /// returning a partial list.
        /// </summary>
        public async Task<List<Patient>> PullAllPatientsFromMedplumAsync()
        {
            var pulledPatients = new List<Patient>();
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}Patient");
                if (!response.IsSuccessStatusCode) return pulledPatients;
                var bundle = await response.Content.ReadFromJsonAsync<JsonElement>();
                if (!bundle.TryGetProperty("entry", out var entries)) return pulledPatients;

                foreach (var entry in entries.EnumerateArray())
                {
                    if (!entry.TryGetProperty("resource", out var res)) continue;
                    if (!res.TryGetProperty("id", out var id)) continue;

                    var patient = BuildPatientFromJson(id.GetString() ?? string.Empty, res, string.Empty,
                        $"{DateTime.Now:yyyy}-MD-{id.GetString()?.Substring(0, 8)}");
                    if (patient != null)
                        pulledPatients.Add(patient);
                }
            }
            catch { throw; }
            return pulledPatients;
        }

        /// <summary>
        /// Collects every resource of one type across all pages, 100 per request, and returns the
        /// resource objects rather than the bundle entries. A non-null patientId adds a subject
        /// filter: ("Condition", "123") requests Condition?subject=123&amp;_count=100. An empty
        /// string still adds subject= with no value.
        /// </summary>
        public async Task<List<JsonElement>> GetMedplumResourcesAsync(string resourceType, string patientId = null)
        {
            var allResources = new List<JsonElement>();
            string url = patientId != null
                ? $"{_baseUrl}{resourceType}?subject={patientId}&_count=100"
                : $"{_baseUrl}{resourceType}?_count=100";

            while (url != null)
            {
                var bundle = await GetFhirBundleAsync(url);

                if (!bundle.EnumerateEntries().Any())
                {
                    break;
                }

                // pageCount counts only kept resources, so it can be below the page's entry count;
                // it is the value CheckRateLimit receives.
                int pageCount = 0;
                foreach (var entry in bundle.EnumerateEntries())
                {
                    if (!entry.TryGetProperty("resource", out var resource))
                        continue;

                    if (!resource.TryGetProperty("id", out _))
                        continue;

                    allResources.Add(resource);
                    pageCount++;
                }

                // Follow the next-page link if Medplum has provided one.
                url = bundle.GetNextLink();

                Console.WriteLine(
                    $"[{resourceType}] Page fetched: pageCount={pageCount}, " +
                    $"cumulativeCount={allResources.Count}, next={(url == null ? "null" : "present")}");

                CheckRateLimit(pageCount);
            }

            Console.WriteLine($"[{resourceType}] Pagination complete: total={allResources.Count}");
            return allResources;
        }

        /// <summary>
        /// Posts a Condition whose subject reference is built from PatientId. It returns the server
        /// id, or null after logging when the server rejects the payload, the response lacks an id,
        /// or an exception occurs. A null Status throws in ToLower and ends in the catch.
        /// </summary>
        public async Task<string?> CreateConditionInMedplumAsync(Condition condition)
        {
            try
            {
                // explicit FHIR R4 structure
                var medplumPayload = new
                {
                    resourceType = "Condition",
                    subject = new { reference = $"Patient/{condition.PatientId}" },
                    code = new { text = condition.Code },
                    clinicalStatus = new
                    {
                        coding = new[]
                        {
                            new
                            {
                                // The clinical code is resolved only when Status equals resolved
                                // ignoring case, and active otherwise; Remission maps to active
                                // while display keeps Remission.
                                system = "http://terminology.hl7.org/CodeSystem/condition-clinical",
                                code = condition.Status.ToLower() == "resolved" ? "resolved" : "active",
                                display = condition.Status
                            }
                        }
                    },
                    recordedDate = (condition.RecordedDate?.Kind == DateTimeKind.Unspecified
                        ? condition.RecordedDate.Value.ToUniversalTime()
                        : (condition.RecordedDate ?? DateTime.UtcNow)),
                    note = string.IsNullOrWhiteSpace(condition.Notes) ? null : new[] { new { text = condition.Notes } }
                };

                // recordedDate follows the observation timestamp rule: Unspecified values are
                // converted from local to UTC, and a missing date becomes now. A blank Notes makes
                // note null instead of an array.
                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}Condition", medplumPayload);
                if (!response.IsSuccessStatusCode)
                {
                    var medplumError = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Condition payload. Status={response.StatusCode}, Body={medplumError}");
                    return null;
                }

                var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();

                if (responseJson.TryGetProperty("id", out var id))
                {
                    Console.WriteLine($"Successfully CREATED FHIR Condition ID {id.GetString()} in Medplum.");
                    return id.GetString();
                }
                // Printing the anonymous payload uses its generated ToString, which lists each
                // property name and value.
                Console.WriteLine($"Medplum CREATE Error (Condition): Response received but missing 'id' field. Payload: {medplumPayload}");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Medplum CREATE Error (Condition): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Pulls every Condition across pages, 100 per request, and maps each with defaults: empty
        /// patient id, Unknown Condition, Active and empty notes. RecordedBy is the one user
        /// reference fetched before paging. Any exception returns the conditions mapped so far.
        /// </summary>
        public async Task<List<Condition>> PullAllConditionsFromMedplumAsync()
        {
            var pulledConditions = new List<Condition>();
            try
            {
                string url = $"{_baseUrl}Condition?_count=100";
                // Fetched before the first page. When no user is cached yet, this call also sets
                // the bearer Authorization header on the shared client.
                var systemUser = await GetCurrentHumanUserAsync();

                while (url != null)
                {
                    var bundle = await GetFhirBundleAsync(url);

                    if (!bundle.EnumerateEntries().Any())
                    {
                        break;
                    }

                    foreach (var entry in bundle.EnumerateEntries())
                    {
                        if (!entry.TryGetProperty("resource", out var res))
                            continue;

                        if (!res.TryGetProperty("id", out var id))
                            continue;

                        // The TryGetProperty pair only checks that a reference exists.
                        // GetJsonPropertyString returns null for a non-string value, which keeps
                        // patientId empty; otherwise the last path segment is kept, so
                        // Patient/abc123 becomes abc123.
                        var patientId = "";
                        if (res.TryGetProperty("subject", out var subject) &&
                            subject.TryGetProperty("reference", out var refNode))
                        {
                            var refStr = GetJsonPropertyString(subject, "reference");
                            patientId = string.IsNullOrWhiteSpace(refStr) ? patientId : refStr.Split('/').Last();
                        }

                        // code.text is used if it is not blank; otherwise the first coding's
                        // display, otherwise the default.
                        var code = "Unknown Condition";
                        if (res.TryGetProperty("code", out var conditionCode))
                        {
                            var text = GetJsonPropertyString(conditionCode, "text");
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                code = text;
                            }
                            else if (conditionCode.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0)
                            {
                                var display = GetJsonPropertyString(coding[0], "display");
                                if (!string.IsNullOrWhiteSpace(display))
                                {
                                    code = display;
                                }
                            }
                        }

                        // Status takes the display of the first clinicalStatus coding, not its
                        // code. If there is no display, it stays Active.
                        var status = "Active";
                        if (res.TryGetProperty("clinicalStatus", out var clinicalStatus) &&
                            clinicalStatus.TryGetProperty("coding", out var statusCoding) &&
                            statusCoding.GetArrayLength() > 0)
                        {
                            var display = GetJsonPropertyString(statusCoding[0], "display");
                            if (!string.IsNullOrWhiteSpace(display))
                                status = display;
                        }

                        // Only the first note's text is kept.
                        var notes = "";
                        if (res.TryGetProperty("note", out var noteArray) && noteArray.GetArrayLength() > 0)
                            notes = noteArray[0].TryGetProperty("text", out var noteText) ? noteText.GetString() ?? "" : "";

                        // RecordedDate comes from meta.lastUpdated, not the resource's
                        // recordedDate field, and falls back to the pull time. DateTime.TryParse
                        // converts a string with Z or an offset to local time, so the stored value
                        // has Local kind.
                        var lastUpdated = DateTime.UtcNow;
                        if (res.TryGetProperty("meta", out var meta) &&
                            meta.TryGetProperty("lastUpdated", out var lastUpdatedVal))
                        {
                            var parsed = GetJsonPropertyString(meta, "lastUpdated");
                            if (!string.IsNullOrWhiteSpace(parsed) && DateTime.TryParse(parsed, out var parsedDate))
                                lastUpdated = parsedDate;
                        }

                        pulledConditions.Add(new Condition
                        {
                            ExternalMedplumId = id.GetString() ?? string.Empty, PatientId = patientId,
                            Code = code, Status = status, Notes = notes,
                            RecordedDate = lastUpdated,
                            RecordedBy = systemUser
                        });
                    }

                    url = bundle.GetNextLink();
                }
                // Called once with 1 after the last page, not once per page with a count as
                // GetMedplumResourcesAsync does.
                CheckRateLimit(1);
                return pulledConditions;
            }
            catch { return pulledConditions; }
        }

        /// <summary>
        /// Sends the same payload as the create plus an id that matches the URL, and skips a
        /// condition without ExternalMedplumId. A rejected status is logged. Exceptions reach the
        /// caller, including the one from ToLower on a null Status.
        /// </summary>
        public async Task UpdateConditionInMedplumAsync(Condition condition)
        {
            if (string.IsNullOrEmpty(condition.ExternalMedplumId)) return;
            try
            {
                var medplumPayload = new
                {
                    resourceType = "Condition",
                    id = condition.ExternalMedplumId,
                    subject = new { reference = $"Patient/{condition.PatientId}" },
                    code = new { text = condition.Code },
                    clinicalStatus = new
                    {
                        coding = new[]
                        {
                            new
                            {
                                system = "http://terminology.hl7.org/CodeSystem/condition-clinical",
                                code = condition.Status.ToLower() == "resolved" ? "resolved" : "active",
                                display = condition.Status
                            }
                        }
                    },
                    recordedDate = (condition.RecordedDate?.Kind == DateTimeKind.Unspecified
                        ? condition.RecordedDate.Value.ToUniversalTime()
                        : (condition.RecordedDate ?? DateTime.UtcNow)),
                    note = string.IsNullOrWhiteSpace(condition.Notes) ? null : new[] { new { text = condition.Notes } }
                };
                var response = await _httpClient.PutAsJsonAsync($"{_baseUrl}Condition/{condition.ExternalMedplumId}", medplumPayload);
                if (!response.IsSuccessStatusCode)
                {
                    var medplumError = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Condition payload. Status={response.StatusCode}, Body={medplumError}");
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// As with the practitioner delete, exceptions propagate and the status is not read.
        /// </summary>
        public async Task DeleteConditionInMedplumAsync(string medplumId)
        {
            if (string.IsNullOrEmpty(medplumId)) return;
            var response = await _httpClient.DeleteAsync($"{_baseUrl}Condition/{medplumId}");
        }

        /// <summary>
        /// Pulls every Observation across pages and maps each with RecordedBy set to the cached
        /// user reference. Each mapped resource is logged, and a total plus a sample are printed at
        /// the end. Any exception returns what was mapped so far.
        /// </summary>
        public async Task<List<Observation>> PullAllObservationsFromMedplumAsync()
        {
            var pulledObservations = new List<Observation>();
            try
            {
                string url = $"{_baseUrl}Observation?_count=100";
                var systemUser = await GetCurrentHumanUserAsync();

                while (url != null)
                {
                    var bundle = await GetFhirBundleAsync(url);

                    if (!bundle.EnumerateEntries().Any())
                    {
                        break;
                    }

                    foreach (var entry in bundle.EnumerateEntries())
                    {
                        if (!entry.TryGetProperty("resource", out var res))
                            continue;

                        if (!res.TryGetProperty("id", out var id))
                            continue;

                        // Reference handling matches the condition pull. refString is declared
                        // outside the if so the log line can show the raw reference, or blank when
                        // there is none.
                        var patientId = "";
                        string? refString = null;
                        if (res.TryGetProperty("subject", out var subject) &&
                            subject.TryGetProperty("reference", out var refNode))
                        {
                            refString = GetJsonPropertyString(subject, "reference");
                            patientId = string.IsNullOrWhiteSpace(refString) ? patientId : refString.Split('/').Last();
                        }

                        Console.WriteLine($"[OBSERVATION PULL] Resource ID={id.GetString()}, SubjectRef={refString}, ExtractedPatientId={patientId}");

                        var code = "Unknown Observation";
                        if (res.TryGetProperty("code", out var codeProp))
                        {
                            var text = GetJsonPropertyString(codeProp, "text");
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                code = text;
                            }
                            else if (codeProp.TryGetProperty("coding", out var coding) && coding.GetArrayLength() > 0)
                            {
                                var display = GetJsonPropertyString(coding[0], "display");
                                if (!string.IsNullOrWhiteSpace(display))
                                {
                                    code = display;
                                }
                            }
                        }

                        // For a number, JsonElement.ToString gives the raw JSON text, so 7.50
                        // stays "7.50". A missing valueQuantity leaves "0" and an empty unit, and
                        // a non-string unit is ignored.
                        var value = "0"; var unit = "";
                        if (res.TryGetProperty("valueQuantity", out var valueQ))
                        {
                            if (valueQ.TryGetProperty("value", out var val)) value = val.ToString();
                            var unitStr = GetJsonPropertyString(valueQ, "unit");
                            unit = string.IsNullOrWhiteSpace(unitStr) ? unit : unitStr;
                        }

                        // A missing, non-string or blank status keeps Normal, which
                        // UpdatePatientInMedplumAsync filters out of its sync.
                        var status = "Normal";
                        if (res.TryGetProperty("status", out var stat))
                        {
                            var statText = stat.ValueKind == JsonValueKind.String ? stat.GetString() : null;
                            status = string.IsNullOrWhiteSpace(statText) ? status : statText;
                        }

                        // Only a string effectiveDateTime is read; other shapes leave the pull
                        // time. A parsed value with Z or an offset becomes local time.
                        var effectiveDateTime = DateTime.UtcNow;
                        if (res.TryGetProperty("effectiveDateTime", out var effDate))
                        {
                            var dateStr = effDate.ValueKind == JsonValueKind.String ? effDate.GetString() : null;
                            if (!string.IsNullOrWhiteSpace(dateStr) && DateTime.TryParse(dateStr, out var parsedDate))
                                effectiveDateTime = parsedDate;
                        }

                        pulledObservations.Add(new Observation
                        {
                            ExternalMedplumId = id.GetString() ?? string.Empty,
                            PatientId = patientId,
                            Code = code,
                            Value = value,
                            Unit = unit,
                            Status = status,
                            EffectiveDateTime = effectiveDateTime,
                            RecordedBy = systemUser
                        });
                    }

                    url = bundle.GetNextLink();
                }
                CheckRateLimit(1);

                Console.WriteLine($"[OBSERVATION PULL] Total pulled from Medplum: {pulledObservations.Count}");
                // Take(10) caps the sample, so a large pull prints at most ten lines here.
                foreach (var o in pulledObservations.Take(10))
                {
                    Console.WriteLine($"  Observation: PatientId={o.PatientId}, Code={o.Code}, Value={o.Value}");
                }

                return pulledObservations;
            }
            catch { return pulledObservations; }
        }

        /// <summary>
        /// The payload follows the same timestamp and value rules as
        /// UpdateObservationInMedplumAsync. Returns the new id, or null on a rejected status or
        /// HttpRequestException; other exceptions reach the caller.
        /// </summary>
        public async Task<string?> CreateObservationInMedplumAsync(Observation observation)
        {
            try
            {
                // Ensure the Patient reference resolves before creating the Observation
                var patientResponse = await _httpClient.GetAsync($"{_baseUrl}fhir/R4/Patient/{observation.PatientId}");
                // Any non-success from the patient lookup, not only not-found, returns null before
                // anything is posted.
                if (!patientResponse.IsSuccessStatusCode)
                {
                    Console.WriteLine($"[OBSERVATION CREATE] Patient/{observation.PatientId} not found on Medplum FHIR server. Cannot create Observation.");
                    return null;
                }

                var medplumPayload = new
                {
                    resourceType = "Observation",
                    status = observation.Status,
                    code = new { text = observation.Code },
                    subject = new { reference = $"Patient/{observation.PatientId}" },
                    effectiveDateTime = (observation.EffectiveDateTime?.Kind == DateTimeKind.Unspecified
                        ? observation.EffectiveDateTime.Value.ToUniversalTime()
                        : (observation.EffectiveDateTime ?? DateTime.UtcNow)),
                    valueQuantity = new
                    {
                        value = double.TryParse(observation.Value, out var val) ? val : 0.0,
                        unit = observation.Unit
                    }
                };

                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}fhir/R4/Observation", medplumPayload);
                if (!response.IsSuccessStatusCode)
                {
                    var medplumError = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Observation payload. Status={response.StatusCode}, Body={medplumError}");
                    return null;
                }

                var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                return GetJsonProperty(responseJson, "id")?.GetString();
            }
            catch (HttpRequestException httpEx)
            {
                Console.WriteLine($"Medplum Connectivity Warning (Observation/Create): {httpEx.Message}");
                return null;
            }
        }

        /// <summary>
        /// Handled like the patient delete: an empty id sends nothing, success is logged, and
        /// exceptions are logged and swallowed.
        /// </summary>
        public async Task DeleteObservationInMedplumAsync(string medplumId)
        {
            if (string.IsNullOrEmpty(medplumId)) return;
            try
            {
                var response = await _httpClient.DeleteAsync($"{_baseUrl}Observation/{medplumId}");
                if (response.IsSuccessStatusCode) Console.WriteLine($"Successfully DELETED FHIR Observation ID {medplumId} from Medplum.");
            }
            catch (Exception ex) { Console.WriteLine($"Medplum DELETE Error (Observation): {ex.Message}"); }
        }

        /// <summary>
        /// Posts an Organization with one identifier under _hpcsaSystem and active always true.
        /// Returns the new id, or null on a rejected status or any exception, without logging.
        /// </summary>
        public async Task<string?> CreateOrganizationInMedplumAsync(Organization organization)
        {
            try
            {
                var medplumPayload = new
                {
                    resourceType = "Organization",
                    identifier = new[] { new { system = _hpcsaSystem, value = organization.RegistrationNumber } },
                    name = organization.Name,
                    type = new[] { new { text = organization.Type } },
                    active = true
                };

                var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}fhir/R4/Organization", medplumPayload);
                if (!response.IsSuccessStatusCode) return null;

                var responseJson = await response.Content.ReadFromJsonAsync<JsonElement>();
                return GetJsonProperty(responseJson, "id")?.GetString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Sends the create payload plus an id and skips records with no ExternalMedplumId. A
        /// rejected status is logged; exceptions reach the caller.
        /// </summary>
        public async Task UpdateOrganizationInMedplumAsync(Organization organization)
        {
            if (string.IsNullOrEmpty(organization.ExternalMedplumId)) return;
            try
            {
                var medplumPayload = new
                {
                    resourceType = "Organization",
                    id = organization.ExternalMedplumId,
                    identifier = new[] { new { system = _hpcsaSystem, value = organization.RegistrationNumber } },
                    name = organization.Name,
                    type = new[] { new { text = organization.Type } },
                    active = true
                };

                var putResponse = await _httpClient.PutAsJsonAsync($"{_baseUrl}Organization/{organization.ExternalMedplumId}", medplumPayload);
                if (!putResponse.IsSuccessStatusCode)
                {
                    var responseBody = await putResponse.Content.ReadAsStringAsync();
                    Console.WriteLine($"Medplum rejected Organization payload. Status={putResponse.StatusCode}, Body={responseBody}");
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Exceptions from DeleteAsync propagate, and the response status is not read.
        /// </summary>
        public async Task DeleteOrganizationInMedplumAsync(string medplumId)
        {
            if (string.IsNullOrEmpty(medplumId)) return;
            var response = await _httpClient.DeleteAsync($"{_baseUrl}Organization/{medplumId}");
        }

        /// <summary>
        /// Reads a single Organization response without paging. name defaults to Medplum
        /// Organization, and type defaults to Healthcare Provider or takes the first type entry's
        /// text. MED-ORG- plus the first six id characters gives the registration number: id
        /// a1b2c3d4 gives MED-ORG-a1b2c3. A name that is not a JSON string makes GetString throw,
        /// and the catch returns what was gathered so far.
        /// </summary>
        public async Task<List<Organization>> PullAllOrganizationsFromMedplumAsync()
        {
            var pulledOrgs = new List<Organization>();
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}Organization");
                if (!response.IsSuccessStatusCode) return pulledOrgs;

                var bundle = await response.Content.ReadFromJsonAsync<JsonElement>();
                if (!bundle.TryGetProperty("entry", out var entries)) return pulledOrgs;

                foreach (var entry in entries.EnumerateArray())
                {
                    if (!entry.TryGetProperty("resource", out var res)) continue;
                    if (!res.TryGetProperty("id", out var id)) continue;

                    string name = "Medplum Organization";
                    if (res.TryGetProperty("name", out var n)) name = n.GetString() ?? name;

                    string type = "Healthcare Provider";
                    if (res.TryGetProperty("type", out var typeArr) && typeArr.GetArrayLength() > 0)
                    {
                        if (typeArr[0].TryGetProperty("text", out var txt)) type = txt.GetString() ?? type;
                    }

                    pulledOrgs.Add(new Organization
                    {
                        ExternalMedplumId = id.GetString() ?? string.Empty,
                        Name = name, Type = type,
                        RegistrationNumber = $"MED-ORG-{id.GetString()?.Substring(0, 6)}"
                    });
                }
                CheckRateLimit(pulledOrgs.Count);
                return pulledOrgs;
            }
            catch { return pulledOrgs; }
        }

        /// <summary>
        /// Returns the property wrapped as nullable so callers can chain ?.GetString(). That
        /// GetString call still throws if the id is present but neither a string nor null.
        /// </summary>
        private static JsonElement? GetJsonProperty(JsonElement element, string propertyName)
        {
            if (element.TryGetProperty(propertyName, out var value))
                return value;
            return null;
        }

        /// <summary>
        /// Unlike GetJsonProperty, this also returns null when the value is not a string; {"unit":
        /// 5} yields null, so callers keep their defaults.
        /// </summary>
        private static string? GetJsonPropertyString(JsonElement element, string propertyName)
        {
            if (element.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String)
                return value.GetString();
            return null;
        }

        /// <summary>
        /// Holds one bundle's JSON; the paged loops call EnumerateEntries and GetNextLink on it
        /// after each fetch.
        /// </summary>
        private readonly struct FhirBundle
        {
            private readonly JsonElement _json;

            public FhirBundle(JsonElement json)
            {
                _json = json;
            }

            /// <summary>
            /// An iterator, so each enumeration re-reads the entry array; the Any() check and the
            /// foreach after it walk the entries twice. A missing or non-array entry property
            /// yields nothing, which the callers treat as an empty page that ends paging.
            /// </summary>
            public IEnumerable<JsonElement> EnumerateEntries()
            {
                if (_json.TryGetProperty("entry", out var entries) &&
                    entries.ValueKind == JsonValueKind.Array)
                {
                    foreach (var entry in entries.EnumerateArray())
                    {
                        yield return entry;
                    }
                }
            }

            /// <summary>
            /// Returns the url of the first link whose relation equals next in any case, so NEXT
            /// also matches. Non-object links and links without relation are skipped, and a next
            /// link without url is passed over. Null means there is no further page.
            /// </summary>
            public string? GetNextLink()
            {
                if (_json.TryGetProperty("link", out var links) &&
                    links.ValueKind == JsonValueKind.Array)
                {
                    foreach (var link in links.EnumerateArray())
                    {
                        if (link.ValueKind != JsonValueKind.Object)
                            continue;
                        if (!link.TryGetProperty("relation", out var rel))
                            continue;
                        if (!string.Equals(rel.GetString(), "next", StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (link.TryGetProperty("url", out var url))
                            return url.GetString();
                    }
                }
                return null;
            }
        }
    }
}
