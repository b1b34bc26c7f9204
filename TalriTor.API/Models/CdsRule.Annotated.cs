/*
 * Stored decision-support rule: a short RuleId and RuleType, a description, its parameters as a
 * JSON string, and the severity and recommendation to report; new rules are enabled by default.
 */
#nullable enable
using System;
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models
{
    public class CdsRule
    {
        public int Id { get; set; }

        /// <summary>
        /// Strings default to empty, so an unset required field fails validation instead of being
        /// null.
        /// </summary>
        [Required]
        [MaxLength(64)]
        public string RuleId { get; set; } = string.Empty;

        [Required]
        [MaxLength(64)]
        public string RuleType { get; set; } = string.Empty;

        [Required]
        [MaxLength(500)]
        public string Description { get; set; } = string.Empty;

        [Required]
        public string ParametersJson { get; set; } = string.Empty;

        [Required]
        [MaxLength(20)]
        public string Severity { get; set; } = string.Empty;

        [Required]
        [MaxLength(1000)]
        public string Recommendation { get; set; } = string.Empty;

        public bool Enabled { get; set; } = true;

        public DateTime CreatedDate { get; set; }
    }
}
