/*
 * An allergy record returned to clients. Id starts as null! and must be assigned; every other
 * field may stay null, and LastOccurrence is a DateTime, not text.
 */
using System;

namespace TalriTor.API.DTOs
{
    public class AllergyResponseDto
    {
        public string Id { get; set; } = null!;
        public string? PatientId { get; set; }
        public string? Substance { get; set; }
        public string? ClinicalStatus { get; set; }
        public string? VerificationStatus { get; set; }
        public DateTime? LastOccurrence { get; set; }
        public string? Reaction { get; set; }
        public string? Severity { get; set; }
    }
}
