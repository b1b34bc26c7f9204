/*
 * Reads one patient's clinical data from a FHIR REST server and flattens each resource into the
 * app's models. Patient-scoped lists come from SearchAsync, which queries by patient and follows
 * next links across pages; the mappers then pull values with Text and Concept, which give an empty
 * string rather than throwing when a path is absent, and with Date, which falls back to DateTime's
 * default. HTTP errors surface as exceptions from GetFromJsonAsync.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CDS.API.DTOs;
using CDS.API.Models;

namespace CDS.API.Services;

public class FhirService
{
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Program configures this client with the server base address and bearer token; every relative
    /// path below resolves against that address.
    /// </summary>
    public FhirService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<PatientDto>
        GetPatientAsync(string patientId)
    {
        // Read directly by id, not by search; a non-success status throws.
        var patient =
            await _httpClient.GetFromJsonAsync<JsonElement>(
                $"Patient/{patientId}");

        var birthDate =
            Date(Text(patient, "birthDate"));

        // Year gap, then one less if this year's birthday is still ahead: born in June, checked in
        // March with a gap of 25, the birth date is later than today minus 25 years, so age is 24.
        var age =
            DateTime.Today.Year - birthDate.Year;

        if (birthDate > DateTime.Today.AddYears(-age))
        {
            age--;
        }

        // Uses the first name entry's first given name and family name; Trim drops the space when
        // either is empty.
        return new PatientDto
        {
            Id = Text(patient, "id"),

            Name = $"{Text(patient, "name", "given")} {Text(patient, "name", "family")}".Trim(),

            Age = age,

            Gender = Text(patient, "gender")
        };
    }

    public async Task<List<ConditionModel>>
        GetConditionsAsync(string patientId)
    {
        return (await SearchAsync("Condition", patientId))
            .Select(x => new ConditionModel
            {
                Id = Text(x, "id"),

                ConditionName = Concept(x, "code"),

                ClinicalStatus = Concept(x, "clinicalStatus"),

                VerificationStatus = Concept(x, "verificationStatus"),

                RecordedDate = Date(Text(x, "recordedDate"))
            })
            .ToList();
    }

    public async Task<List<AllergyModel>>
        GetAllergiesAsync(string patientId)
    {
        return (await SearchAsync("AllergyIntolerance", patientId))
            .Select(x => new AllergyModel
            {
                Id = Text(x, "id"),

                AllergyName = Concept(x, "code"),

                Criticality = Text(x, "criticality"),

                ClinicalStatus = Concept(x, "clinicalStatus")
            })
            .ToList();
    }

    public async Task<List<MedicationModel>>
        GetMedicationsAsync(string patientId)
    {
        return (await SearchAsync("MedicationRequest", patientId))
            .Select(x => new MedicationModel
            {
                Id = Text(x, "id"),

                MedicationName = Concept(x, "medicationCodeableConcept"),

                Status = Text(x, "status"),

                Dosage = Text(x, "dosageInstruction", "text")
            })
            .ToList();
    }

    public async Task<List<ObservationModel>>
        GetObservationsAsync(string patientId)
    {
        // Unit is taken from the first component only; the sort puts the diastolic component last
        // and keeps the others in order, so diastolic 90 listed before systolic 145 still reads
        // "145/90".
        return (await SearchAsync("Observation", patientId))
            .Select(x => new ObservationModel
            {
                Id = Text(x, "id"),

                ObservationName = Concept(x, "code"),

                // Blood pressure comes as components: "systolic/diastolic" (the diastolic, LOINC 8462-4, goes last)
                Value = x.TryGetProperty("component", out var components)
                    ? string.Join("/", components.EnumerateArray()
                        .OrderBy(c => Text(c, "code", "coding", "code") == "8462-4")
                        .Select(c => Text(c, "valueQuantity", "value")))
                    : Text(x, "valueQuantity", "value"),

                Unit = x.TryGetProperty("component", out components)
                    ? Text(components, "valueQuantity", "unit")
                    : Text(x, "valueQuantity", "unit"),

                EffectiveDate = Date(Text(x, "effectiveDateTime"))
            })
            .ToList();
    }

    public async Task<EncounterModel?>
        GetEncounterAsync(string patientId)
    {
        // Keeps only the first encounter the server returns, or null when the search finds none.
        return (await SearchAsync("Encounter", patientId))
            .Select(x => new EncounterModel
            {
                Id = Text(x, "id"),

                EncounterType = Concept(x, "type"),

                Status = Text(x, "status"),

                Location = Text(x, "location", "location", "display"),

                EncounterDate = Date(Text(x, "period", "start"))
            })
            .FirstOrDefault();
    }

    public async Task<List<string>>
        GetServiceRequestsAsync(string patientId)
    {
        return (await SearchAsync("ServiceRequest", patientId))
            .Select(x => Concept(x, "code"))
            .ToList();
    }

    public async Task<int>
        GetPatientCountAsync()
    {
        var bundle =
            await _httpClient.GetFromJsonAsync<JsonElement>(
                "Patient?_summary=count");

        // A _summary=count search returns a bundle carrying the total; GetProperty throws if it is
        // absent.
        return bundle.GetProperty("total").GetInt32();
    }

    // The resources of a search, on every page of its bundle ("next" links)
    private async Task<List<JsonElement>>
        SearchAsync(string resourceType, string patientId)
    {
        var resources = new List<JsonElement>();

        string? url = $"{resourceType}?patient={Uri.EscapeDataString(patientId)}";

        while (url != null)
        {
            var bundle =
                await _httpClient.GetFromJsonAsync<JsonElement>(url);

            // A page without entries adds nothing; an entry lacking resource makes GetProperty
            // throw.
            if (bundle.TryGetProperty("entry", out var entries))
                resources.AddRange(entries.EnumerateArray().Select(e => e.GetProperty("resource")));

            // An absolute next url is requested as is, ignoring BaseAddress; when no link has
            // relation "next", FirstOrDefault yields null and the loop ends.
            url = bundle.TryGetProperty("link", out var links)
                ? links.EnumerateArray().Where(l => Text(l, "relation") == "next").Select(l => Text(l, "url")).FirstOrDefault()
                : null;
        }

        return resources;
    }

    // Text of a CodeableConcept: its text, else the first coding's display or code
    private static string Concept(JsonElement resource, string name)
    {
        var text = Text(resource, name, "text");

        // E.g. {"coding":[{"code":"X1"}]} has no text or display, so the result is "X1".
        if (text == string.Empty)
            text = Text(resource, name, "coding", "display");

        if (text == string.Empty)
            text = Text(resource, name, "coding", "code");

        return text;
    }

    // Follows the property path, taking the first item of each list on the way
    private static string Text(JsonElement element, params string[] path)
    {
        foreach (var name in path)
        {
            // Stepping into lists first lets "name","given" read name[0].given[0]; an empty list
            // stays an array, fails the object check and gives an empty string.
            if (element.ValueKind == JsonValueKind.Array && element.GetArrayLength() > 0)
                element = element[0];

            if (element.ValueKind != JsonValueKind.Object ||
                !element.TryGetProperty(name, out element))
                return string.Empty;
        }

        if (element.ValueKind == JsonValueKind.Array && element.GetArrayLength() > 0)
            element = element[0];

        // Numbers keep their raw JSON text, so 7.0 stays "7.0"; booleans, objects and null give an
        // empty string.
        return element.ValueKind switch
        {
            JsonValueKind.String => element.GetString()!,
            JsonValueKind.Number => element.GetRawText(),
            _ => string.Empty
        };
    }

    private static DateTime Date(string value)
    {
        // TryParse uses the current culture; any failure, an empty string included, gives
        // DateTime's default value.
        return DateTime.TryParse(value, out var date) ? date : default;
    }
}
