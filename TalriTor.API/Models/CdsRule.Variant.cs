/*
 * Configurable decision-support rule with an id and type, description, parameters kept as JSON
 * text, severity, recommendation and an enabled flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models
{
    public class CdsRule
    {
        public int Id { get; set; }

        [Required]
        [MaxLength(64)]
        public string RuleId { get; set; } = null!;

        [Required]
        [MaxLength(64)]
        public string RuleType { get; set; } = null!;

        [Required]
        [MaxLength(500)]
        public string Description { get; set; } = null!;

        /// <summary>
        /// Starts as an empty JSON object "{}", so a new rule has parseable parameter text before
        /// any is set.
        /// </summary>
        [Required]
        public string ParametersJson { get; set; } = "{}";

        [Required]
        [MaxLength(20)]
        public string Severity { get; set; } = null!;

        [Required]
        [MaxLength(1000)]
        public string Recommendation { get; set; } = null!;

        public bool Enabled { get; set; } = true;

        public DateTime CreatedDate { get; set; }
    }
}
