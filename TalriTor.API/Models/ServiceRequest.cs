using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

/// <summary>
/// Request for a clinical service. Status and intent must each be one of the listed codes, matched
/// against the whole value, so "active" passes and "activex" does not.
/// </summary>
public class ServiceRequest : BaseEntity
{
    /// <summary>
    /// System URI for the identifier
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string IdentifierSystem { get; set; } = string.Empty;

    /// <summary>
    /// Unique identifier value for the service request
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string IdentifierValue { get; set; } = string.Empty;

    /// <summary>
    /// Current status of the service request
    /// </summary>
    [Required]
    [RegularExpression("draft|active|on-hold|revoked|completed|entered-in-error|unknown")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Intent of the service request
    /// </summary>
    [Required]
    [RegularExpression("proposal|plan|directive|order|original-order|reflex-order|filler-order|instance-order|option")]
    public string Intent { get; set; } = string.Empty;

    /// <summary>
    /// Comparator for quantity value
    /// </summary>
    /// <example>"<"</example>
    [RegularExpression("<=|<|>=|>|ad")]
    public string? QuantityComparator { get; set; }

    /// <summary>
    /// Numeric value for the requested quantity
    /// </summary>
    /// <example>12.5</example>
    [Range(0.01, 999999)]
    public decimal? QuantityValue { get; set; }

    /// <summary>
    /// Unit of measure
    /// </summary>
    /// <example>"days"</example>
    [MaxLength(50)]
    public string? QuantityUnit { get; set; }

    /// <summary>
    /// The only required link. It must name an existing patient for the record to save.
    /// </summary>
    [Required]
    public string PatientId { get; set; } = null!;

    /// <summary>
    /// When the service was occurred
    /// </summary>
    /// <example>"2023-05-15T14:30:00Z"</example>
    public DateTimeOffset? OccurrenceDateTime { get; set; }

    public string? RequesterPractitionerId { get; set; }
    /// <summary>
    /// Navigation property to requester practitioner
    /// </summary>
    [ForeignKey(nameof(RequesterPractitionerId))]
    public virtual Practitioner? RequesterPractitioner { get; set; }

    /// <summary>
    /// Like NoteText, capped at 4000 characters by validation and column size.
    /// </summary>
    [MaxLength(4000)]
    public string? PatientInstruction { get; set; }

    [MaxLength(4000)]
    public string? NoteText { get; set; }

    /// <summary>
    /// Optional author. A note can exist with no author, and an author can be set with no text.
    /// </summary>
    public string? NoteAuthorPractitionerId { get; set; }
    [ForeignKey(nameof(NoteAuthorPractitionerId))]
    public virtual Practitioner? NoteAuthorPractitioner { get; set; }

    /// <summary>
    /// Kept separate from OccurrenceDateTime, so the note time can differ from when the service
    /// took place.
    /// </summary>
    public DateTimeOffset? NoteTime { get; set; }
    /// <summary>
    /// Navigation property to patient
    /// </summary>
    [ForeignKey(nameof(PatientId))]
    public virtual Patient Patient { get; set; } = null!;
}
