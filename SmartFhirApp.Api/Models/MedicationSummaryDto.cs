/*
 * One medication request row on the dashboard; status, authored date and dosage are optional text,
 * so dates stay strings.
 */
namespace SmartFhirApp.Api.Models;

public class MedicationSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Display { get; set; } = string.Empty;
    public string? Status { get; set; }
    public string? AuthoredOn { get; set; }
    public string? Dosage { get; set; }
}
