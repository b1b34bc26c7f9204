/*
 * Entity for a patient's condition. FHIR-style fields (identifier, clinical and verification
 * status, category, severity, code) are flattened into strings. It has onset, abatement and
 * recorded times, links to the patient and to recorder and asserter practitioners, and the server
 * id and sync time used by the FHIR sync.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class Condition : BaseEntity
    {
        public string? ConditionId { get; set; }

        public string? ResourceType { get; set; }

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

        public string? ConditionCode { get; set; }
        public string? ConditionDisplay { get; set; }

        /// <summary>
        /// MedplumFhirService reads and writes Code, Display, ClinicalStatus and IdentifierSystem;
        /// it does not touch ConditionCode or ConditionDisplay.
        /// </summary>
        public string? Code { get; set; }
        public string? Display { get; set; }

        public string PatientId { get; set; }
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; }

        public DateTime OnsetDateTime { get; set; }

        /// <summary>
        /// The sync sets and sends OnsetDate. The non-nullable OnsetDateTime and RecordedDate keep
        /// their defaults on pulled conditions.
        /// </summary>
        public DateTimeOffset? OnsetDate { get; set; }

        public DateTime? AbatementDateTime { get; set; }

        public DateTime RecordedDate { get; set; }

        public string? RecorderId { get; set; }
        [ForeignKey("RecorderId")]
        public virtual Practitioner Recorder { get; set; }

        public string? AsserterId { get; set; }
        [ForeignKey("AsserterId")]
        public virtual Practitioner Asserter { get; set; }

        public string? MedplumId { get; set; }
        public DateTime? MedplumLastSyncedAt { get; set; }
        public string? VersionId { get; set; }
    }
}
