/*
 * Adds required, length-capped condition id and description fields to the care-plan creation
 * request.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs;

public partial class CreateCarePlanRequestDto
{
    [Required, MaxLength(64)]
    public string ConditionId { get; set; } = null!;

    [Required, MaxLength(1000)]
    public string Description { get; set; } = null!;
}
