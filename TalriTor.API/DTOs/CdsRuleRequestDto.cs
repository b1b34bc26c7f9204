using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Request model for creating or updating clinical decision support rules
    /// </summary>
    public class CdsRuleRequestDto
    {
        /// <summary>
        /// Unique identifier for the rule (e.g., "DV-001")
        /// </summary>
        [Required]
        [MaxLength(64)]
        public string RuleId { get; set; } = string.Empty;

        /// <summary>
        /// Type of rule: AllergyDrugConflict, ObservationThreshold, or ConditionMedicationGap
        /// </summary>
        [Required]
        [RegularExpression("^(AllergyDrugConflict|ObservationThreshold|ConditionMedicationGap)$")]
        public string RuleType { get; set; } = string.Empty;

        /// <summary>
        /// Human-readable description of the rule
        /// </summary>
        [Required]
        [MaxLength(500)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// JSON string containing rule-specific parameters
        /// </summary>
        [Required]
        public string ParametersJson { get; set; } = "{}";

        /// <summary>
        /// Severity level: info, warning, or critical
        /// </summary>
        [RegularExpression("^(info|warning|critical)$")]
        public string Severity { get; set; } = "warning";

        /// <summary>
        /// Clinical recommendation text to be shown when alert triggers
        /// </summary>
        [Required]
        [MaxLength(1000)]
        public string Recommendation { get; set; } = string.Empty;

        /// <summary>
        /// Whether the rule is active and should be evaluated
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
