namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Data consumed to create or update a RiskAssessment (FHIR)
    /// Focused on the most commonly used fields for Patient Admission
    /// </summary>
    public class RiskAssessmentDto
    {
        // --- Core ---

        public string Status { get; set; } = string.Empty; // registered | preliminary | final | amended +


        // --- Subject / context (optional; used for mapping to Patient resource) ---
        public string? PatientId { get; set; }                    // Patient id (not a resource reference)
        /// <summary>
        /// Occurrence time is optional; null leaves it unset on the assessment.
        /// </summary>
        public DateTimeOffset? OccurrenceDateTime { get; set; }    // optional

        public string? PerformerPractitionerId { get; set; }      // optional

        // --- Notes ---
        public string? NoteText { get; set; }
        /// <summary>
        /// Author and time apply only when NoteText is given.
        /// </summary>
        public string? NoteAuthorPractitionerId { get; set; }      // optional
        public DateTimeOffset? NoteTime { get; set; }
    }
}
