/*
 * One alert on the dashboard; RiskAssessmentService weighs each alert by its Severity, matched
 * without regard to case.
 */
namespace SmartFhirApp.Api.Models;

public class CdsAlertDto
{
    public string Id { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string? Status { get; set; }
}
