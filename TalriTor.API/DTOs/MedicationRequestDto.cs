using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Data consumed to create or update a MedicationRequest (FHIR)
    /// </summary>
    public class MedicationRequestDto
    {
        // FHIR R4

        [Required]
        public string Status { get; set; } = string.Empty;   // Required

        [Required]
        public string Intent { get; set; } = string.Empty;   // Required

        /// <summary>
        /// Priority is optional; Status, Intent and MedicationCode are the only fields validation
        /// requires.
        /// </summary>
        public string? Priority { get; set; }

        [Required]
        public string MedicationCode { get; set; } = string.Empty; // Required

        /// <summary>
        /// Patient ID (not a resource reference, just the SQL ID for server-side lookup)
        /// </summary>
        public string? PatientId { get; set; }

        /// <summary>
        /// Optional human-readable text that accompanies MedicationCode.
        /// </summary>
        public string? MedicationDisplay { get; set; }
    }
}
