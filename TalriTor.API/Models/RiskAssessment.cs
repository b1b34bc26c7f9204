using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

/// <summary>
/// Risk assessment for one patient. The performer and note author are optional links to
/// practitioners.
/// </summary>
public class RiskAssessment : BaseEntity
{
    /// <summary>
    /// Current status of the assessment
    /// </summary>
    /// <example>final</example>
    [Required]
    [RegularExpression("registered|preliminary|final|amended|corrected|cancelled|entered-in-error|unknown")]
    public string Status { get; set; } = string.Empty;

    // Actual clinical foreign key
    [Required]
    public string PatientId { get; set; } = null!;

    /// <summary>
    /// When the assessment was made
    /// </summary>
    /// <example>2023-05-15T14:30:00Z</example>
    public DateTimeOffset? OccurrenceDateTime { get; set; }

    /// <summary>
    /// Who performed the assessment
    /// </summary>
    /// <example>123e4567-e89b-12d3-a456-426614174000</example>
    public string? PerformerPractitionerId { get; set; }
    /// <summary>
    /// Practitioner who performed the assessment
    /// </summary>
    [ForeignKey(nameof(PerformerPractitionerId))]
    public virtual Practitioner? PerformerPractitioner { get; set; }

    /// <summary>
    /// Maps to a column capped at 4000 characters; longer notes fail validation.
    /// </summary>
    [MaxLength(4000)]
    public string? NoteText { get; set; }

    /// <summary>
    /// May be null when the note has no recorded author; only then is the navigation below empty.
    /// </summary>
    public string? NoteAuthorPractitionerId { get; set; }
    [ForeignKey(nameof(NoteAuthorPractitionerId))]
    public virtual Practitioner? NoteAuthorPractitioner { get; set; }

    public DateTimeOffset? NoteTime { get; set; }
    /// <summary>
    /// Navigation property to patient
    /// </summary>
    [ForeignKey(nameof(PatientId))]
    public virtual Patient Patient { get; set; } = null!;
}
