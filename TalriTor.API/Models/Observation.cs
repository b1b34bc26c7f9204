/*
 * Observation model for a coded measurement with a numeric value and unit. It also stores
 * effective and issued times, an optional note and an interpretation. It links to the patient, the
 * performing practitioner and the note author.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class Observation : BaseEntity
{
    public string? Status { get; set; }

    [MaxLength(100)]
    public string? CategoryCode { get; set; }

    [MaxLength(200)]
    public string? CategoryDisplay { get; set; }

    /// <summary>
    /// ValidateAndNormalizeObservation only warns when this fails its LOINC-shaped pattern. For
    /// example, "8867-4" passes and "8867" gets a warning.
    /// </summary>
    [MaxLength(100)]
    public string? ObservationCode { get; set; }

    [MaxLength(250)]
    public string? ObservationDisplay { get; set; }

    public string? Code { get; set; }
    public string? Display { get; set; }
    public double? Value { get; set; }
    public string? Unit { get; set; }
    public string? ValueUnit { get; set; }
    /// <summary>
    /// Separate from EffectiveDateTime below. Only EffectiveDateTime is checked for future values
    /// during validation.
    /// </summary>
    public DateTimeOffset? EffectiveDate { get; set; }

    // Relationship with Patient
    public string? PatientId { get; set; }

    [ForeignKey("PatientId")]
    public virtual Patient? Patient { get; set; }

    // Relationship with Practitioner
    public string? PerformerPractitionerId { get; set; }

    /// <summary>
    /// Performer and note author are two independent foreign keys to Practitioner and may name the
    /// same or different rows.
    /// </summary>
    [ForeignKey("PerformerPractitionerId")]
    public virtual Practitioner? PerformerPractitioner { get; set; }

    public DateTimeOffset? EffectiveDateTime { get; set; }
    public DateTimeOffset? Issued { get; set; }

    /// <summary>
    /// Caps the column size and annotation validation at 4000 characters.
    /// </summary>
    [MaxLength(4000)]
    public string? NoteText { get; set; }

    public string? NoteAuthorPractitionerId { get; set; }

    [ForeignKey("NoteAuthorPractitionerId")]
    public virtual Practitioner? NoteAuthorPractitioner { get; set; }

    public DateTimeOffset? NoteTime { get; set; }

    [MaxLength(100)]
    public string? InterpretationCode { get; set; }

    [MaxLength(200)]
    public string? InterpretationDisplay { get; set; }

    // FHIR/Medplum fields
    public string? MedplumId { get; set; }
    public DateTime? MedplumLastSyncedAt { get; set; }
    /// <summary>
    /// Hides the inherited non-nullable VersionId, as in Condition.
    /// </summary>
    public string? VersionId { get; set; }

}
