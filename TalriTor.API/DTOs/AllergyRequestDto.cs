/*
 * Request body for creating or updating an allergy or intolerance record. Clinical status,
 * verification status and type are [Required]; everything else may be left out. The empty-string
 * defaults still fail validation because [Required] rejects empty strings unless told otherwise.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Data transfer object for creating or updating an AllergyIntolerance (FHIR)
    /// </summary>
    public class AllergyRequestDto
    {
        // FHIR R4

        [Required]
        public string ClinicalStatus { get; set; } = string.Empty;

        [Required]
        public string VerificationStatus { get; set; } = string.Empty;

        [Required]
        public string Type { get; set; } = string.Empty; // allergy | intolerance

        /// <summary>
        /// Criticality and the fields below carry no validation attributes, so any missing value
        /// simply stays null.
        /// </summary>
        public string? Criticality { get; set; }

        public string? AsserterPatientId { get; set; }

        public string? RecorderPractitionerId { get; set; }

        public string? PatientId { get; set; }

        public string? Substance { get; set; }
        public string? Reaction { get; set; }
        public string? Severity { get; set; }
        public DateTime? LastOccurrence { get; set; }
    }
}
