/*
 * Carries a risk assessment record with offset-aware timestamps; Status, PatientId and NoteText
 * are declared non-null yet hold null until assigned.
 */
using System;

namespace TalriTor.API.DTOs
{
    public class RiskAssessmentDto
    {
        public string Status { get; set; } = null!;
        public string PatientId { get; set; } = null!;
        public DateTimeOffset? OccurrenceDateTime { get; set; }
        public string? PerformerPractitionerId { get; set; }
        public string NoteText { get; set; } = null!;
        public string? NoteAuthorPractitionerId { get; set; }
        public DateTimeOffset? NoteTime { get; set; }
    }
}
