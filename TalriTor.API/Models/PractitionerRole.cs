using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    /// <summary>
    /// PractitionerRole links one practitioner to one organization and one location for a period;
    /// all three references are required, so deleting any target affects the role.
    /// </summary>
    public class PractitionerRole : BaseEntity
    {
        // FHIR R5 specific fields
        [Required]
        public string PractitionerRoleId { get; set; } // Business identifier for FHIR R5
        [Required]
        public string ResourceType { get; set; } // Required for FHIR R5

        // FHIR R5 Identifier
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }

        // FHIR R5 Period
        [Required]
        public DateTime PeriodStart { get; set; } // Required for FHIR R5
        [Required]
        public DateTime PeriodEnd { get; set; } // Required for FHIR R5

        // FHIR R5 Practitioner Reference
        [Required]
        public string PractitionerId { get; set; } // Required for FHIR R5

        [ForeignKey("PractitionerId")]
        public Practitioner Practitioner { get; set; }

        // FHIR R5 Organization Reference
        [Required]
        public string OrganizationId { get; set; } // Required for FHIR R5

        [ForeignKey("OrganizationId")]
        public Organization Organization { get; set; }

        // FHIR R5 Role (CodeableReference)
        [Required]
        public string RoleSystem { get; set; } // Required for FHIR R5
        [Required]
        public string RoleCode { get; set; } // Required for FHIR R5
        [Required]
        public string RoleDisplay { get; set; } // Required for FHIR R5

        // FHIR R5 Specialty (Optional, multiple possible in FHIR but using one for now)
        public string? SpecialtyCode { get; set; }
        public string? SpecialtyDisplay { get; set; }

        // FHIR R5 Location Reference
        [Required]
        public string LocationId { get; set; } // Required for FHIR R5

        [ForeignKey("LocationId")]
        public Location Location { get; set; }

        // FHIR R5 HealthcareService Reference (Optional)
        public string? HealthcareServiceId { get; set; }

        // FHIR R5 Telecom fields
        [Required]
        public string TelecomSystem { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomUse { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomValue { get; set; } // Required for FHIR R5

        // FHIR R5 Availability fields (optional)
        public string? NotAvailableDescription { get; set; }
        /// <summary>
        /// The unavailability window is optional, and either end may be null on its own.
        /// </summary>
        public DateTime? NotAvailableStart { get; set; }
        public DateTime? NotAvailableEnd { get; set; }
    }
}
