using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

/// <summary>
/// Evaluates condition, observation and medication data against clinical decision rules.
/// </summary>
public interface ICDSRuleEngine
{
    /// <summary>
    /// The controller reads RiskLevel ("High"/"Medium") and each Recommendations entry.
    /// </summary>
    CDSResult Evaluate(
        List<ConditionSummaryDto> conditions,
        List<ObservationSummaryDto> observations,
        List<MedicationSummaryDto> medications);
}
