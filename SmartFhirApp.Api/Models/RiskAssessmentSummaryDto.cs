/*
 * One risk assessment row; the probability is a percent, and every field but Id may be null.
 */
namespace SmartFhirApp.Api.Models;

public class RiskAssessmentSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string? Method { get; set; }
    public string? Date { get; set; }
    public string? Prediction { get; set; }
    public double? ProbabilityPercent { get; set; }
}
