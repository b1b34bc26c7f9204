using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TalriTor.API.Models;

namespace TalriTor.API.Models
{
    /// <summary>
    /// RiskAssessment is tied to one patient, with an optional performer and an optional note
    /// author, both practitioners.
    /// </summary>
    public class RiskAssessment : BaseEntity
    {
        /// <summary>
        /// FHIR RiskAssessment.status (registered | preliminary | final | amended | corrected | cancelled | entered-in-error | unknown).
        /// </summary>
        [Required]
        [RegularExpression("registered|preliminary|final|amended|corrected|cancelled|entered-in-error|unknown")]
        public string Status { get; set; } = "registered";

        /// FHIR RiskAssessment.subject — required to associate the assessment with a Patient
        [Required]
        public string PatientId { get; set; } = default!;
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; } = default!;

        /// <summary>When the risk assessment was performed (occurrenceDateTime).</summary>
        public DateTimeOffset? OccurrenceDateTime { get; set; }

        /// FHIR RiskAssessment.performer.reference → Practitioner
        public string? PerformerPractitionerId { get; set; }
        [ForeignKey("PerformerPractitionerId")]
        public virtual Practitioner? PerformerPractitioner { get; set; }

        /// FHIR RiskAssessment.note[0].text — clinical note / justification
        [MaxLength(4000)]
        public string? NoteText { get; set; }

        /// FHIR RiskAssessment.note[0].author.reference → Practitioner
        public string? NoteAuthorPractitionerId { get; set; }
        [ForeignKey("NoteAuthorPractitionerId")]
        public virtual Practitioner? NoteAuthorPractitioner { get; set; }

        /// FHIR RiskAssessment.note[0].time
        public DateTimeOffset? NoteTime { get; set; }
    }
}
