/*
 * One condition row; RiskAssessmentService counts it as active when ClinicalStatus is null, empty
 * or "active" in any case.
 */
namespace SmartFhirApp.Api.Models;

public class ConditionSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Display { get; set; } = string.Empty;
    public string? ClinicalStatus { get; set; }
    public string? Severity { get; set; }
    public string? OnsetDate { get; set; }
}
