/*
 * Entity for a care plan about one required subject patient, with an optional authoring patient
 * and a plan period. It holds a single flattened activity whose performer is a practitioner.
 * Status, intent and activity status must match fixed word lists through DataAnnotations
 * validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class CarePlan : BaseEntity
    {
        public string? AuthorPatientId { get; set; }
        [ForeignKey("AuthorPatientId")]
        public virtual Patient AuthorPatient { get; set; }

        /// <summary>
        /// RegularExpressionAttribute requires the whole value to match and is case-sensitive, so
        /// "active" passes while "Active" or "inactive" fail; a null value passes it and is caught
        /// by Required instead.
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

        // CarePlan Period Fields
        public DateTimeOffset? PeriodStart { get; set; }
        public DateTimeOffset? PeriodEnd { get; set; }

        // CarePlan Activity Detail Fields
        [RegularExpression("not-started|scheduled|in-progress|on-hold|completed|cancelled")]
        public string? ActivityStatus { get; set; }

        public DateTimeOffset? ActivityScheduledStart { get; set; }
        public DateTimeOffset? ActivityScheduledEnd { get; set; }

        public string? ActivityPerformerPractitionerId { get; set; }
        [ForeignKey("ActivityPerformerPractitionerId")]
        public virtual Practitioner ActivityPerformerPractitioner { get; set; }
    }
}
