/*
 * Describes one clinical rule read from JSON, mapping camel-case keys to properties. Each optional
 * field switches on its own check: allergy with medication, a systolic threshold, or an HbA1c
 * threshold.
 */
using System.Text.Json.Serialization;

namespace CDS.API.Models
{
    public class RuleModel
    {
        [JsonPropertyName("allergy")]
        public string? Allergy { get; set; }

        [JsonPropertyName("medication")]
        public string? Medication { get; set; }

        [JsonPropertyName("systolicBP")]
        public int? SystolicBP { get; set; }

        [JsonPropertyName("hba1c")]
        public decimal? HbA1c { get; set; }

        [JsonPropertyName("ruleName")]
        public string RuleName { get; set; } = string.Empty;

        [JsonPropertyName("severity")]
        public string Severity { get; set; } = string.Empty;
    }
}
