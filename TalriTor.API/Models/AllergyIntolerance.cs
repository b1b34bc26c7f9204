/*
 * Entity model for an allergy or intolerance record, with identity and audit columns inherited
 * from BaseEntity. Every field here is nullable, so a row needs nothing beyond what BaseEntity
 * supplies. ValidateAndNormalizeAllergy fills a blank Criticality with "low" and lowercases it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class AllergyIntolerance : BaseEntity
{
    public string? ClinicalStatus { get; set; }
    public string? VerificationStatus { get; set; }
    public string? Type { get; set; }
    public string? Criticality { get; set; }
    public string? Substance { get; set; }
    public string? Reaction { get; set; }
    public string? ReactionSeverity { get; set; }
    public DateTime? LastOccurrence { get; set; }
    public string? AllergyJson { get; set; }

    // Relationship with Patient
    public string? PatientId { get; set; }

    [ForeignKey("PatientId")]
    public virtual Patient? Patient { get; set; }

    // Optional Asserter relationship with Patient
    public string? AsserterPatientId { get; set; }

    /// <summary>
    /// Asserter reuses the Patient table through a second foreign key, so one allergy can point at
    /// two different patient rows.
    /// </summary>
    [ForeignKey("AsserterPatientId")]
    public virtual Patient? AsserterPatient { get; set; }

    // Optional Recorder relationship with Practitioner
    public string? RecorderPractitionerId { get; set; }

    [ForeignKey("RecorderPractitionerId")]
    public virtual Practitioner? RecorderPractitioner { get; set; }
}
