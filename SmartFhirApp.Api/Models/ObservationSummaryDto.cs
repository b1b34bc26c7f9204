/*
 * One observation row whose value is either numeric with a unit or text; dates and the reference
 * range stay strings.
 */
namespace SmartFhirApp.Api.Models;

public class ObservationSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string Display { get; set; } = string.Empty;
    public string? EffectiveDate { get; set; }
    public double? ValueNumeric { get; set; }
    public string? Unit { get; set; }
    public string? ValueText { get; set; }
    public string? ReferenceRangeText { get; set; }
    /// <summary>
    /// RiskAssessmentService adds 10 points for each row where this is true.
    /// </summary>
    public bool IsAbnormal { get; set; }
}
