/*
 * Carries a CDS rule definition posted by a client, with data-annotation limits checked during
 * model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs;

public class CdsRuleRequestDto
{
    [Required, MaxLength(64)]
    public string RuleId { get; set; } = null!;

    /// <summary>
    /// The pattern is anchored and case-sensitive, so only these exact three names pass.
    /// </summary>
    [Required, RegularExpression("^(AllergyDrugConflict|ObservationThreshold|ConditionMedicationGap)$")]
    public string RuleType { get; set; } = null!;

    [Required, MaxLength(500)]
    public string Description { get; set; } = null!;

    [Required]
    public string ParametersJson { get; set; } = null!;

    /// <summary>
    /// There is no Required here, and a null or empty value passes the pattern check.
    /// </summary>
    [RegularExpression("^(info|warning|critical)$")]
    public string Severity { get; set; } = null!;

    [Required, MaxLength(1000)]
    public string Recommendation { get; set; } = null!;

    public bool Enabled { get; set; } = true;
}
