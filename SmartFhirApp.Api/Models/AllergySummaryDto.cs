/*
 * One allergy row on the patient dashboard; Criticality may be null.
 */
namespace SmartFhirApp.Api.Models;

public class AllergySummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Display { get; set; } = string.Empty;
    public string? Criticality { get; set; }
}
