/*
 * One care plan row on the dashboard: a title, an optional status and its activity texts.
 */
namespace SmartFhirApp.Api.Models;

public class CarePlanSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Status { get; set; }
    public List<string> Activities { get; set; } = new();
}
