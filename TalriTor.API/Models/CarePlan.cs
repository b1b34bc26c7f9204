/*
 * Care plan model mapped by Entity Framework. Status, intent and activity status are limited to
 * fixed code lists by RegularExpression attributes when data-annotation validation runs. The
 * subject patient is required and the author patient is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class CarePlan : BaseEntity
{
    /// <summary>
    /// RegularExpressionAttribute accepts a value only when the match covers the whole string, so
    /// "active" passes and "inactive" fails. Matching is case-sensitive, so "Active" also fails.
    /// </summary>
    [Required]
    [RegularExpression("draft|active|on-hold|revoked|completed|entered-in-error|unknown")]
    public string Status { get; set; } = string.Empty;

    [Required]
    [RegularExpression("proposal|plan|order|option")]
    public string Intent { get; set; } = string.Empty;

    public string? AuthorPatientId { get; set; }

    [ForeignKey("AuthorPatientId")]
    public virtual Patient? AuthorPatient { get; set; }

    /// <summary>
    /// Required, unlike AuthorPatientId. Both point at Patient through separate foreign keys.
    /// </summary>
    [Required]
    public string SubjectPatientId { get; set; }

    [ForeignKey("SubjectPatientId")]
    public virtual Patient SubjectPatient { get; set; } = null!;

    public DateTimeOffset? PeriodStart { get; set; }
    public DateTimeOffset? PeriodEnd { get; set; }

    /// <summary>
    /// A null or empty ActivityStatus skips this check, because the attribute treats empty input as
    /// valid.
    /// </summary>
    [RegularExpression("not-started|scheduled|in-progress|on-hold|completed|cancelled")]
    public string? ActivityStatus { get; set; }
    public DateTimeOffset? ActivityScheduledStart { get; set; }
    public DateTimeOffset? ActivityScheduledEnd { get; set; }

    // Relationship with Practitioner (Optional)
    public string? ActivityPerformerPractitionerId { get; set; }

    [ForeignKey("ActivityPerformerPractitionerId")]
    public virtual Practitioner? ActivityPerformerPractitioner { get; set; }

}
