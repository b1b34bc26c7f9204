/*
 * The result of RiskAssessmentService.Compute: a 0 to 100 score, its level and one text line per
 * factor.
 */
namespace SmartFhirApp.Api.Models;

public class ComputedRiskScoreDto
{
    public int Score { get; set; }
    public string Level { get; set; } = string.Empty;
    public List<string> Factors { get; set; } = new();
}
