/*
 * Nullable reference annotations are turned off for this file. Each coded concept arrives as a
 * code and display pair. There are no validation attributes, so omitted strings stay empty rather
 * than null.
 */
#nullable disable
namespace TalriTor.API.DTOs;

/// <summary>
/// DTO for Condition creation/update (maps 1:1 to Swagger schema)
/// </summary>
public class ConditionRequestDto
{
    public string ClinicalStatusCode { get; set; } = string.Empty;
    public string ClinicalStatusDisplay { get; set; } = string.Empty;

    public string VerificationStatusCode { get; set; } = string.Empty;
    public string VerificationStatusDisplay { get; set; } = string.Empty;

    public string SeverityCode { get; set; } = string.Empty;
    public string SeverityDisplay { get; set; } = string.Empty;

    public string ConditionCode { get; set; } = string.Empty;
    public string ConditionDisplay { get; set; } = string.Empty;

    public string RecorderId { get; set; } = string.Empty;
    public string AsserterId { get; set; } = string.Empty;

    /// <summary>
    /// Onset and recorded dates are non-nullable and become DateTime.MinValue if omitted; only the
    /// abatement date can be null.
    /// </summary>
    public DateTime OnsetDateTime { get; set; }
    public DateTime? AbatementDateTime { get; set; }
    public DateTime RecordedDate { get; set; }
}
