/*
 * One flattened row for a condition list. It carries the patient's name and human-readable display
 * text rather than coded status values, so a list can show it without further lookups.
 */
namespace TalriTor.API.DTOs;

/// <summary>
/// Summary DTO for Condition list view
/// </summary>
public class ConditionListDto
{
    public string Id { get; set; } = string.Empty;
    public string PatientId { get; set; } = string.Empty;
    public string PatientName { get; set; } = string.Empty;
    public string ConditionCode { get; set; } = string.Empty;
    public string ConditionDisplay { get; set; } = string.Empty;
    public string ClinicalStatusDisplay { get; set; } = string.Empty;
    public string VerificationStatusDisplay { get; set; } = string.Empty;
    public string SeverityDisplay { get; set; } = string.Empty;
    /// <summary>
    /// Non-nullable, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public DateTime RecordedDate { get; set; }
}
