/*
 * Scores a patient from mapped summaries. A fever above 102°F adds 40, an active diabetes
 * condition adds 20, and an active or on-hold Warfarin order adds 30, each with a recommendation
 * line. The total is then clamped to 0–100 and banded into High, Medium or Low.
 */
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

public class CDSRuleEngine : ICDSRuleEngine
{
    public CDSResult Evaluate(List<ConditionSummaryDto> conditions, List<ObservationSummaryDto> observations, List<MedicationSummaryDto> medications)
    {
        var result = new CDSResult();

        // Only the first observation whose display mentions temperature is checked; any later
        // readings are ignored.
        var tempObs = observations.FirstOrDefault(o => o.Display.Contains("temperature", StringComparison.OrdinalIgnoreCase));
        if (tempObs?.ValueNumeric is double temp)
        {
            // A missing unit, or any unit containing F in either case, counts as Fahrenheit;
            // anything else is converted, so 39 becomes 39*9/5+32 = 102.2, which passes the
            // threshold.
            var isFahrenheit = tempObs.Unit == null || tempObs.Unit.Contains("F", StringComparison.OrdinalIgnoreCase);
            var tempF = isFahrenheit ? temp : (temp * 9 / 5) + 32;
            if (tempF > 102)
            {
                result.Score += 40;
                result.Recommendations.Add($"High fever detected ({tempF:F1}°F).");
            }
        }

        // A condition with no clinical status counts as active.
        if (conditions.Any(c => c.Display.Contains("Diabetes", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(c.ClinicalStatus) || string.Equals(c.ClinicalStatus, "active", StringComparison.OrdinalIgnoreCase))))
        {
            result.Score += 20;
            result.Recommendations.Add("Active diabetes diagnosis on record.");
        }

        if (medications.Any(m => m.Display.Contains("Warfarin", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(m.Status) || m.Status is "active" or "on-hold")))
        {
            result.Score += 30;
            result.Recommendations.Add("Active Warfarin order requires INR monitoring.");
        }

        result.Score = Math.Clamp(result.Score, 0, 100);
        // A score of 70 or more is High and 40 to 69 is Medium, so 70 is High, 50 is Medium and 30
        // is Low.
        result.RiskLevel = result.Score >= 70 ? "High" : (result.Score >= 40 ? "Medium" : "Low");

        return result;
    }
}
