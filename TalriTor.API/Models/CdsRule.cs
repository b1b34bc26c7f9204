/*
 * Configurable decision-support rule with an integer key and a separate string RuleId. Its
 * parameters are raw JSON text that defaults to an empty object. It also holds the severity and
 * recommendation an alert can carry, and is enabled by default.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models;

public class CdsRule
{
    public int Id { get; set; }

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
    public string ParametersJson { get; set; } = "{}";

    [Required]
    [MaxLength(20)]
    public string Severity { get; set; } = "warning";

    [Required]
    [MaxLength(1000)]
    public string Recommendation { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
}
