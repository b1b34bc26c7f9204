/*
 * The patient header: an id, a display name, and an optional gender, birth date text, age and
 * record identifier.
 */
namespace SmartFhirApp.Api.Models;

public class PatientSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Gender { get; set; }
    public string? BirthDate { get; set; }
    public int? Age { get; set; }
    public string? MrnOrIdentifier { get; set; }
}
