/*
 * Care plan entity: an optional authoring patient, a required subject patient, an optional period,
 * and one flattened activity with its own status, schedule and performing practitioner, each
 * patient or practitioner link named through its own ForeignKey id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class CarePlan : BaseEntity
    {
        public string AuthorPatientId { get; set; }
        [ForeignKey("AuthorPatientId")]
        public virtual Patient AuthorPatient { get; set; }

        /// <summary>
        /// The pattern must match the whole value, so "inactive" fails; [Required] is needed
        /// because null passes the pattern check.
        /// </summary>
        [Required]
        [RegularExpression("draft|active|on-hold|revoked|completed|entered-in-error|unknown")]
        public string Status { get; set; }

        [Required]
        [RegularExpression("proposal|plan|order|option")]
        public string Intent { get; set; }

        [Required]
        public string SubjectPatientId { get; set; }
        [ForeignKey("SubjectPatientId")]
        public virtual Patient SubjectPatient { get; set; }

        public DateTimeOffset? PeriodStart { get; set; }

        public DateTimeOffset? PeriodEnd { get; set; }

        /// <summary>
        /// Optional: the pattern check lets null through.
        /// </summary>
        [RegularExpression("not-started|scheduled|in-progress|on-hold|completed|cancelled")]
        public string ActivityStatus { get; set; }

        public DateTimeOffset? ActivityScheduledStart { get; set; }

        public DateTimeOffset? ActivityScheduledEnd { get; set; }

        public string ActivityPerformerPractitionerId { get; set; }
        [ForeignKey("ActivityPerformerPractitionerId")]
        public virtual Practitioner ActivityPerformerPractitioner { get; set; }
    }
}
