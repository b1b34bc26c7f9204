/*
 * One row of the observation list. PatientName and ObservationDisplay default to empty text, while
 * the ids, the code, the status, the interpretation and the time may be null.
 */
namespace TalriTor.API.DTOs;

/// <summary>
/// Summary DTO for Observation list view
/// </summary>
public class ObservationListDto
{
    public string Id { get; set; } = string.Empty;
    public string? PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? ObservationCode { get; set; }
    public string ObservationDisplay { get; set; } = string.Empty;
    public string? Status { get; set; }
    public string? InterpretationDisplay { get; set; }
    public DateTimeOffset? EffectiveDateTime { get; set; }
}
