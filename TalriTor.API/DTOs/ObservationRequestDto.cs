using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Create/update observation payload.
    /// Keep flexible to start: primarily vital signs (e.g., BP, HR), but allow others.
    /// </summary>
    public class ObservationRequestDto
    {
        /// <summary>
        /// Status and ObservationCode are the only required fields; everything else may be null.
        /// </summary>
        [Required]
        public string Status { get; set; } = string.Empty; // e.g., "final"

        // category (prefer structured but allow text)
        public string? CategoryCode { get; set; }     // e.g., "vital-signs"
        public string? CategoryDisplay { get; set; }  // e.g., "Vital Signs"

        // code of the observation (e.g., LOINC 85354-9 for BP panel)
        [Required]
        public string ObservationCode { get; set; } = string.Empty;
        public string? ObservationDisplay { get; set; } // human-readable, optional

        // subject/patient (for building a Patient resource if you want to persist now)
        public string? PatientId { get; set; }
        /// <summary>
        /// Practitioner ids here are Guids, unlike the string ids used in other request types, so a
        /// non-Guid value fails model binding.
        /// </summary>
        public Guid? PerformerPractitionerId { get; set; } // optional Practitioner UUID

        // time/date
        public DateTimeOffset? EffectiveDateTime { get; set; } // e.g., now
        /// <summary>
        /// Issued is separate from EffectiveDateTime: one is when reported, the other when the
        /// observation applies.
        /// </summary>
        public DateTimeOffset? Issued { get; set; }            // when reported

        public string? NoteText { get; set; }
        /// <summary>
        /// The note author and time apply only when NoteText is given.
        /// </summary>
        public Guid? NoteAuthorPractitionerId { get; set; }
        public DateTimeOffset? NoteTime { get; set; }

        /// <summary>
        /// Interpretation code and display are both optional and independent of each other.
        /// </summary>
        public string? InterpretationCode { get; set; }
        public string? InterpretationDisplay { get; set; }
    }
}
