/*
 * Scores a patient dashboard from its alerts, abnormal observations and active conditions. Points
 * are added for each of these, with one factor line per alert and one per non-empty group. The sum
 * is then clamped to 0 to 100 and mapped to a level.
 */
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

public class RiskAssessmentService : IRiskAssessmentService
{
    public ComputedRiskScoreDto Compute(PatientDashboardDto dashboard)
    {
        var result = new ComputedRiskScoreDto();

        // Each alert, the local-rule alerts included, weighs by its severity.
        foreach (var alert in dashboard.CdsAlerts)
        {
            // The match ignores case; any other severity, such as "low", gives 5.
            var points = alert.Severity.ToLowerInvariant() switch
            {
                "high" => 25,
                "moderate" => 15,
                _ => 5
            };
            result.Score += points;
            result.Factors.Add($"{alert.Severity} alert: {alert.Detail} (+{points})");
        }

        var abnormal = dashboard.Observations.Count(o => o.IsAbnormal);
        if (abnormal > 0)
        {
            result.Score += abnormal * 10;
            result.Factors.Add($"{abnormal} abnormal observation(s) (+{abnormal * 10})");
        }

        // A missing clinical status counts as active, as in the local rules.
        var active = dashboard.Conditions.Count(c => string.IsNullOrEmpty(c.ClinicalStatus) || string.Equals(c.ClinicalStatus, "active", StringComparison.OrdinalIgnoreCase));
        if (active > 0)
        {
            result.Score += active * 5;
            result.Factors.Add($"{active} active condition(s) (+{active * 5})");
        }

        // Every addition is positive, so only the upper bound can apply; the factor lines keep
        // their full points even when the score is capped.
        result.Score = Math.Clamp(result.Score, 0, 100);
        // Two high alerts (50) plus one active condition (5) give 55, which is "moderate"; 60 or
        // more is "high".
        result.Level = result.Score >= 60 ? "high" : (result.Score >= 30 ? "moderate" : "low");
        return result;
    }
}
