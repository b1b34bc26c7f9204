/*
 * Carries a rule definition sent by a client, with DataAnnotations attributes setting which values
 * pass model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs
{
    public class CdsRuleRequestDto
    {
        [Required, MaxLength(64)]
        public string? RuleId { get; set; }

        /// <summary>
        /// RuleType must be exactly one of the three names, with matching case.
        /// </summary>
        [Required]
        [RegularExpression("^(AllergyDrugConflict|ObservationThreshold|ConditionMedicationGap)$")]
        public string? RuleType { get; set; }

        [Required, MaxLength(500)]
        public string? Description { get; set; }

        [Required]
        public string? ParametersJson { get; set; }

        /// <summary>
        /// Severity may be left out, because the regex check passes a null or empty value, but any
        /// other value must be one of the three lowercase words.
        /// </summary>
        [RegularExpression("^(info|warning|critical)$")]
        public string? Severity { get; set; }

        [Required, MaxLength(1000)]
        public string? Recommendation { get; set; }

        /// <summary>
        /// Defaults to false when a request omits it.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
