/*
 * Condition model mapped by Entity Framework. Coded status, category, severity and diagnosis
 * fields are flattened into columns, alongside an optional patient and two optional practitioner
 * links. ValidateAndNormalizeCondition checks ConditionCode, defaults ClinicalStatusCode and
 * rejects a future onset.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class Condition : BaseEntity
{
    /// <summary>
    /// Generated independently of the inherited Id, so the two GUIDs differ on a new instance.
    /// </summary>
    public string ConditionId { get; set; } = Guid.NewGuid().ToString();
    public string ResourceType { get; set; } = "Condition";
    public string? IdentifierSystem { get; set; }
    public string? IdentifierValue { get; set; }
    public string? ClinicalStatusCode { get; set; }
    public string? ClinicalStatusDisplay { get; set; }
    public string? ClinicalStatus { get; set; }
    public string? VerificationStatusCode { get; set; }
    public string? VerificationStatusDisplay { get; set; }
    public string? CategorySystem { get; set; }
    public string? CategoryCode { get; set; }
    public string? CategoryDisplay { get; set; }
    public string? SeverityCode { get; set; }
    public string? SeverityDisplay { get; set; }
    /// <summary>
    /// ValidateAndNormalizeCondition checks this field against the ICD-10 pattern. Code and Display
    /// below are not checked there.
    /// </summary>
    public string? ConditionCode { get; set; }
    public string? ConditionDisplay { get; set; }
    public string? Code { get; set; }
    public string? Display { get; set; }

    // Relationship with Patient
    public string? PatientId { get; set; }

    [ForeignKey("PatientId")]
    public virtual Patient? Patient { get; set; }

    /// <summary>
    /// Non-nullable, so an unset onset is DateTime.MinValue, which passes the future-date check.
    /// </summary>
    public DateTime OnsetDateTime { get; set; }
    public DateTimeOffset? OnsetDate { get; set; }
    public DateTime? AbatementDateTime { get; set; }
    public DateTime RecordedDate { get; set; }

    // Optional relationship with Practitioner
    public string? RecorderId { get; set; }

    /// <summary>
    /// InverseProperty ties each of the two Practitioner foreign keys to its own collection. Entity
    /// Framework needs this when two navigations target the same type.
    /// </summary>
    [ForeignKey("RecorderId"), InverseProperty(nameof(Practitioner.RecordedConditions))]
    public virtual Practitioner? Recorder { get; set; }

    // Optional relationship with Asserter
    public string? AsserterId { get; set; }

    [ForeignKey("AsserterId"), InverseProperty(nameof(Practitioner.AssertedConditions))]
    public virtual Practitioner? Asserter { get; set; }

    // FHIR/Medplum fields
    public string? MedplumId { get; set; }
    public DateTime? MedplumLastSyncedAt { get; set; }
    /// <summary>
    /// Hides the inherited non-nullable VersionId. Code holding a BaseEntity reference sees the
    /// other property.
    /// </summary>
    public string? VersionId { get; set; }

}
