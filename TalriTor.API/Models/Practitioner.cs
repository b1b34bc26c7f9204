using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    /// <summary>
    /// Practitioner holds the FHIR R5 Practitioner fields in flat columns, with one qualification
    /// and one communication entry.
    /// </summary>
    public class Practitioner : BaseEntity
    {
        // FHIR R5 specific fields
        [Required]
        public string PractitionerId { get; set; } // Business identifier for FHIR R5
        [Required]
        public string ResourceType { get; set; } // Required for FHIR R5
        /// <summary>
        /// Unlike Patient.MedplumId, this id has no length limit.
        /// </summary>
        public string? MedplumId { get; set; }
        public DateTime? MedplumLastSyncedAt { get; set; }

        // FHIR R5 Identifier
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }

        // FHIR R5 Name fields
        public string? NameUse { get; set; }
        public string? Prefix { get; set; }
        [Required]
        public string GivenName { get; set; } // Required for FHIR R5
        [Required]
        public string FamilyName { get; set; } // Required for FHIR R5
        public string? Suffix { get; set; }

        // FHIR R5 Telecom fields
        [Required]
        public string TelecomSystem { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomUse { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomValue { get; set; } // Required for FHIR R5

        // FHIR R5 Address fields
        [Required]
        public string AddressUse { get; set; } // Required for FHIR R5
        [Required]
        public string AddressType { get; set; } // Required for FHIR R5
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        [Required]
        public string City { get; set; } // Required for FHIR R5
        [Required]
        public string State { get; set; } // Required for FHIR R5
        [Required]
        public string PostalCode { get; set; } // Required for FHIR R5

        // FHIR R5 administrative gender
        [Required]
        public string Gender { get; set; } // Required for FHIR R5 (male | female | other | unknown)

        // FHIR R5 birthDate
        [Required]
        public DateTime BirthDate { get; set; } // Required for FHIR R5

        // FHIR R5 Photo fields
        public string? PhotoContentType { get; set; }
        public string? PhotoUrl { get; set; }
        public string? PhotoTitle { get; set; }

        // FHIR R5 qualification
        public string? QualificationSystem { get; set; }
        public string? QualificationCode { get; set; }
        public string? QualificationDisplay { get; set; }
        public DateTime? QualificationStart { get; set; }
        public DateTime? QualificationEnd { get; set; }

        // FHIR R5 communication
        public string? CommunicationCode { get; set; }
        public string? CommunicationDisplay { get; set; }

        // Related entities
        public ICollection<Patient> Patients { get; set; }
        public ICollection<Condition> RecordedConditions { get; set; }
        public ICollection<Condition> AssertedConditions { get; set; }
        public ICollection<PractitionerRole> PractitionerRoles { get; set; }
    }
}
