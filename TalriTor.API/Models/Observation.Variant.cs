/*
 * Holds one observation result tied to a patient and up to two practitioners, a performer and a
 * note author, each through its own string key. Every field is nullable, so any of them may be
 * absent. MaxLength caps the category, observation, interpretation and note text columns, while
 * Code, Display and Unit have no cap.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace TalriTor.API.Models
{
    public class Observation : BaseEntity
    {
        public string? Status { get; set; }


        [MaxLength(100)]
        public string? CategoryCode { get; set; }

        [MaxLength(200)]
        public string? CategoryDisplay { get; set; }


        [MaxLength(100)]
        public string? ObservationCode { get; set; }
         
        [MaxLength(250)]
        public string? ObservationDisplay { get; set; }

        public string? Code { get; set; }
        public string? Display { get; set; }

        /// <summary>
        /// Value is a double; Unit holds the unit text, such as a UCUM code.
        /// </summary>
        public double? Value { get; set; }
        public string? Unit { get; set; }

        public DateTimeOffset? EffectiveDate { get; set; }
        
        public string? PatientId { get; set; }
        [ForeignKey("PatientId")]
        public virtual Patient? Patient { get; set; }

        public string? PerformerPractitionerId { get; set; }
        /// <summary>
        /// The two ForeignKey attributes name different key properties, which keeps performer and
        /// note author as two separate relationships to Practitioner rather than one.
        /// </summary>
        [ForeignKey("PerformerPractitionerId")]
        public virtual Practitioner? PerformerPractitioner { get; set; }
        

        public DateTimeOffset? EffectiveDateTime { get; set; }

        public DateTimeOffset? Issued { get; set; }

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


        /// <summary>
        /// MedplumId, MedplumLastSyncedAt and VersionId are plain optional values.
        /// MedplumLastSyncedAt is a DateTime, while the clinical times above are DateTimeOffset
        /// values.
        /// </summary>
        public string? MedplumId { get; set; }

        public DateTime? MedplumLastSyncedAt { get; set; }

        public string? VersionId { get; set; }

    }
}
