/*
 * Holds an encounter submission. The type is required and capped at 50 characters, and a status,
 * if sent, must be one of four lowercase values.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs;

public class EncounterRequestDto
{
    [Required]
    [MaxLength(50)]
    public string EncounterType { get; set; } = null!;

    [Required] public DateTime EncounterDate { get; set; }

    [RegularExpression("^(planned|in-progress|finished|cancelled)$")]
    public string? Status { get; set; }

    public string? Reason { get; set; }
}
