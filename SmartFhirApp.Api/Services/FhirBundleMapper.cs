/*
 * Turns FHIR JSON into flat summary objects. EntriesOfType picks the resources of one type out of
 * a Bundle, and each Map method reads a few fields of a single resource. CodeableConceptText
 * reduces coded values to one display string, and fixed placeholder text stands in where a display
 * is missing. For arrays such as name, identifier, referenceRange, interpretation and prediction,
 * only the first element is read.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

public static class FhirBundleMapper
{
    /// <summary>
    /// Yields lazily as the caller enumerates. A bundle with no entry array yields nothing, and
    /// entries without a resource object are skipped. The type comparison ignores case.
    /// </summary>
    public static IEnumerable<JsonObject> EntriesOfType(JsonNode bundle, string resourceType)
    {
        if (bundle["entry"] is not JsonArray entries) yield break;

        foreach (var entry in entries)
        {
            if (entry?["resource"] is JsonObject resource
                && string.Equals(resource["resourceType"]?.ToString(), resourceType, StringComparison.OrdinalIgnoreCase))
            {
                yield return resource;
            }
        }
    }

    public static PatientSummaryDto MapPatient(JsonObject patient)
    {
        var dto = new PatientSummaryDto();
        if (patient == null) return dto;

        dto.Id = patient["id"]?.ToString() ?? string.Empty;
        dto.Gender = patient["gender"]?.ToString();
        dto.BirthDate = patient["birthDate"]?.ToString();

        // Age is in whole years against the UTC date. The year difference is lowered by one if
        // this year's birthday is still ahead, so someone born in June and checked in March, 30
        // calendar years on, gets 30 and then 29.
        if (!string.IsNullOrEmpty(dto.BirthDate) && DateTime.TryParse(dto.BirthDate, out var bd))
        {
            var today = DateTime.UtcNow;
            var age = today.Year - bd.Year;
            if (bd.Date > today.AddYears(-age)) age--;
            dto.Age = age;
        }

        if (patient["name"] is JsonArray names && names.Count > 0)
        {
            var name = names[0];
            // Given names are joined with spaces, then joined to the family name while skipping
            // blank parts, so a family-only name has no stray space.
            var given = string.Join(" ", (name?["given"] as JsonArray)?.Select(x => x?.ToString()) ?? Array.Empty<string?>());
            var family = name?["family"]?.ToString();
            dto.Name = string.Join(" ", new[] { given, family }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
        // A name that is missing or resolves to only whitespace is replaced with a fixed label.
        if (string.IsNullOrWhiteSpace(dto.Name)) dto.Name = "Unknown Patient";

        if (patient["identifier"] is JsonArray ids && ids.Count > 0)
        {
            // The first identifier's value is used, whatever system it belongs to.
            dto.MrnOrIdentifier = ids[0]?["value"]?.ToString();
        }
        return dto;
    }

    public static ConditionSummaryDto MapCondition(JsonObject c)
    {
        var dto = new ConditionSummaryDto();
        dto.Id = c["id"]?.ToString() ?? string.Empty;
        dto.Display = CodeableConceptText(c["code"] as JsonObject) ?? "Unknown condition";
        // ClinicalStatus is the coded text, which CDSRuleEngine compares to "active".
        dto.ClinicalStatus = CodeableConceptText(c["clinicalStatus"] as JsonObject);
        dto.Severity = CodeableConceptText(c["severity"] as JsonObject);
        dto.OnsetDate = c["onsetDateTime"]?.ToString();
        return dto;
    }

    public static MedicationSummaryDto MapMedicationRequest(JsonObject m)
    {
        string? dosage = null;
        if (m["dosageInstruction"] is JsonArray dos && dos.Count > 0)
        {
            dosage = dos[0]?["text"]?.ToString();
        }
        return new MedicationSummaryDto
        {
            Id = m["id"]?.ToString() ?? string.Empty,
            Display = CodeableConceptText(m["medicationCodeableConcept"] as JsonObject) ?? "Unknown medication",
            Status = m["status"]?.ToString(),
            AuthoredOn = m["authoredOn"]?.ToString(),
            Dosage = dosage
        };
    }

    public static ObservationSummaryDto MapObservation(JsonObject o)
    {
        var dto = new ObservationSummaryDto();
        dto.Id = o["id"]?.ToString() ?? string.Empty;
        dto.Display = CodeableConceptText(o["code"] as JsonObject) ?? "Observation";
        dto.EffectiveDate = o["effectiveDateTime"]?.ToString();

        if (o["valueQuantity"] is JsonObject vq)
        {
            // The number is parsed with the invariant culture, so "38.5" reads the same on any
            // server locale. If parsing fails, ValueNumeric stays unset and ValueText stays null.
            if (vq["value"] != null && double.TryParse(vq["value"]!.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var val)) dto.ValueNumeric = val;
            // The human-readable unit is preferred over the unit code.
            dto.Unit = vq["unit"]?.ToString() ?? vq["code"]?.ToString();
            // Trim drops the trailing space left when no unit is present.
            dto.ValueText = dto.ValueNumeric.HasValue ? $"{dto.ValueNumeric} {dto.Unit}".Trim() : null;
        }
        else if (o["valueString"] != null)
        {
            dto.ValueText = o["valueString"]!.ToString();
        }
        else if (o["valueCodeableConcept"] is JsonObject vcc)
        {
            dto.ValueText = CodeableConceptText(vcc);
        }

        // When the value is numeric, it is flagged abnormal if it falls strictly outside the first
        // range. For a range of 3.5 - 5.0, the value 5.6 is flagged but 5.0 is not. A missing
        // bound prints as "?".
        if (o["referenceRange"] is JsonArray ranges && ranges.Count > 0)
        {
            var r = ranges[0];
            var low = r?["low"]?["value"]?.ToString();
            var high = r?["high"]?["value"]?.ToString();
            if (low != null || high != null)
            {
                dto.ReferenceRangeText = $"{low ?? "?"} - {high ?? "?"} {dto.Unit}".Trim();
                if (dto.ValueNumeric.HasValue)
                {
                    if (double.TryParse(low, NumberStyles.Float, CultureInfo.InvariantCulture, out var lowVal) && dto.ValueNumeric < lowVal) dto.IsAbnormal = true;
                    if (double.TryParse(high, NumberStyles.Float, CultureInfo.InvariantCulture, out var highVal) && dto.ValueNumeric > highVal) dto.IsAbnormal = true;
                }
            }
        }

        if (o["interpretation"] is JsonArray interpretations && interpretations.Count > 0)
        {
            var code = interpretations[0]?["coding"]?[0]?["code"]?.ToString();
            // A listed interpretation code also marks the value abnormal. This step can only set
            // the flag, never clear one set by the range check.
            if (code != null && new[] { "H", "L", "HH", "LL", "A", "AA" }.Contains(code))
                dto.IsAbnormal = true;
        }

        return dto;
    }

    public static CarePlanSummaryDto MapCarePlan(JsonObject cp)
    {
        var activities = new List<string>();
        if (cp["activity"] is JsonArray acts)
        {
            foreach (var act in acts)
            {
                // Each activity's text comes from detail.code, falling back to detail.description;
                // activities with neither are left out.
                var text = CodeableConceptText(act?["detail"]?["code"] as JsonObject) ?? act?["detail"]?["description"]?.ToString();
                if (!string.IsNullOrWhiteSpace(text)) activities.Add(text);
            }
        }

        // Title falls back to the first category's text, then to "Care Plan".
        return new CarePlanSummaryDto
        {
            Id = cp["id"]?.ToString() ?? string.Empty,
            Title = cp["title"]?.ToString() ?? CodeableConceptText(cp["category"]?[0] as JsonObject) ?? "Care Plan",
            Status = cp["status"]?.ToString(),
            Activities = activities
        };
    }

    public static RiskAssessmentSummaryDto MapRiskAssessment(JsonObject ra)
    {
        var dto = new RiskAssessmentSummaryDto();
        dto.Id = ra["id"]?.ToString() ?? string.Empty;
        dto.Method = CodeableConceptText(ra["method"] as JsonObject);
        dto.Date = ra["occurrenceDateTime"]?.ToString();

        if (ra["prediction"] is JsonArray preds && preds.Count > 0)
        {
            var pred = preds[0];
            dto.Prediction = CodeableConceptText(pred?["outcome"] as JsonObject);
            // Probabilities at or below 1 are treated as fractions and scaled, so 0.25 becomes 25
            // and exactly 1 becomes 100, while 25 stays 25.
            if (pred?["probabilityDecimal"] != null && double.TryParse(pred["probabilityDecimal"]!.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var prob))
                dto.ProbabilityPercent = prob <= 1 ? prob * 100 : prob;
        }
        return dto;
    }

    public static CdsAlertDto MapDetectedIssue(JsonObject di)
    {
        // Detail falls back to the issue's code text; severity defaults to "moderate" when absent.
        return new CdsAlertDto
        {
            Id = di["id"]?.ToString() ?? string.Empty,
            Detail = di["detail"]?.ToString() ?? CodeableConceptText(di["code"] as JsonObject) ?? "Clinical decision support alert",
            Severity = di["severity"]?.ToString() ?? "moderate",
            Status = di["status"]?.ToString()
        };
    }

    public static AllergySummaryDto MapAllergy(JsonObject a)
    {
        return new AllergySummaryDto
        {
            Id = a["id"]?.ToString() ?? string.Empty,
            Display = CodeableConceptText(a["code"] as JsonObject) ?? "Unknown allergy",
            Criticality = a["criticality"]?.ToString()
        };
    }

    /// <summary>
    /// Returns the concept's text first, then the first coding's display, then that coding's code,
    /// or null if none of these is present.
    /// </summary>
    private static string? CodeableConceptText(JsonObject? cc)
    {
        if (cc == null) return null;
        if (cc["text"] != null) return cc["text"]!.ToString();
        if (cc["coding"] is JsonArray coding && coding.Count > 0)
        {
            return coding[0]?["display"]?.ToString() ?? coding[0]?["code"]?.ToString();
        }
        return null;
    }
}
