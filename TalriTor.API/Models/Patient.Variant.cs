using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace TalriTor.API.Models
{
    /// <summary>
    /// Patient flattens a FHIR R5 Patient into single columns: one name, one telecom, one address
    /// and one contact, so a resource holding several of each keeps only one here.
    /// </summary>
    public class Patient : BaseEntity
    {
        // FHIR R5 specific fields
        [Required]
        public string ResourceType { get; set; } // Required for FHIR R5
        [Required]
        public string PatientId { get; set; } // Business identifier for FHIR R5
        /// <summary>
        /// MedplumId and MedplumLastSyncedAt stay null until the record has been synced with the
        /// external FHIR server.
        /// </summary>
        [MaxLength(100)]
        public string? MedplumId { get; set; }
        public DateTime? MedplumLastSyncedAt { get; set; }

        [Required]
        public string MedicalRecordNumber { get; set; }

        // FHIR R5 Identifier fields
        [Required]
        public string IdentifierSystem { get; set; } // Required for FHIR R5
        [Required]
        public string IdentifierValue { get; set; } // This will be the patient's ID

        // FHIR R5 HumanName fields
        [Required]
        public string NameUse { get; set; } // Required for FHIR R5
        public string? Prefix { get; set; }
        [Required]
        public string GivenName { get; set; } // Required for FHIR R5
        [Required]
        public string FamilyName { get; set; } // Required for FHIR R5

        // Computed properties for backward compatibility
        [NotMapped]
        public string FirstName
        {
            // FirstName and LastName are unmapped aliases of GivenName and FamilyName; writing
            // either one changes the persisted name field.
            get { return GivenName; }
            set { GivenName = value; }
        }

        [NotMapped]
        public string LastName
        {
            get { return FamilyName; }
            set { FamilyName = value; }
        }

        [NotMapped]
        public DateTime DateOfBirth
        {
            // The getter and setter simply alias BirthDate; the value is stored only once, under
            // BirthDate.
            get { return BirthDate; }
            set { BirthDate = value; }
        }

        // FHIR R5 ContactPoint fields
        [Required]
        public string TelecomSystem { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomUse { get; set; } // Required for FHIR R5
        [Required]
        public string TelecomValue { get; set; } // Required for FHIR R5

        // FHIR R5 Gender
        [Required]
        public string Gender { get; set; } // Required for FHIR R5 (male | female | other | unknown)
        [MaxLength(10)]
        public string? BloodGroup { get; set; }
        /// <summary>
        /// The address is validated only when set; null passes, so Email stays optional.
        /// </summary>
        [EmailAddress, MaxLength(200)]
        public string? Email { get; set; }

        // FHIR R5 BirthDate
        [Required]
        public DateTime BirthDate { get; set; } // Required for FHIR R5

        // FHIR R5 Address fields
        [Required]
        public string AddressUse { get; set; } // Required for FHIR R5
        [Required]
        public string AddressType { get; set; } // Required for FHIR R5
        public string? AddressLine { get; set; }
        [Required]
        public string City { get; set; } // Required for FHIR R5
        [Required]
        public string State { get; set; } // Required for FHIR R5
        [Required]
        public string PostalCode { get; set; } // Required for FHIR R5

        // FHIR R5 MaritalStatus fields (optional)
        public string? MaritalStatusSystem { get; set; }
        public string? MaritalStatusCode { get; set; }
        public string? MaritalStatusDisplay { get; set; }

        // FHIR R5 Contact fields (optional)
        public string? ContactNameUse { get; set; }
        public string? ContactPrefix { get; set; }
        public string? ContactTelecomSystem { get; set; }
        public string? ContactTelecomUse { get; set; }
        public string? ContactTelecomValue { get; set; }
        public string? ContactAddressUse { get; set; }
        public string? ContactAddressType { get; set; }
        public string? ContactAddressLine { get; set; }
        public string? ContactCity { get; set; }
        public string? ContactState { get; set; }
        public string? ContactPostalCode { get; set; }
        public string? ContactGender { get; set; }
        public string? ContactOrganizationId { get; set; }

        /// <summary>
        /// The contact organization and the managing organization are two separate optional foreign
        /// keys into Organization; leaving either id null means no link.
        /// </summary>
        [ForeignKey("ContactOrganizationId")]
        public Organization? ContactOrganization { get; set; }

        public DateTime? ContactPeriodStart { get; set; }
        public DateTime? ContactPeriodEnd { get; set; }

        // FHIR R5 ManagingOrganization
        public string? ManagingOrganizationId { get; set; }

        [ForeignKey("ManagingOrganizationId")]
        public Organization? ManagingOrganization { get; set; }

        // FHIR R5 Photo fields (optional)
        public string? PhotoContentType { get; set; }
        public string? PhotoUrl { get; set; }
        public string? PhotoTitle { get; set; }

        // Legacy field for backward compatibility
        public string? GeneralPractitionerId { get; set; } // Maps to Practitioner resource
        /// <summary>
        /// GeneralPractitionerId is the foreign key behind Practitioner.Patients, so each patient
        /// has at most one general practitioner.
        /// </summary>
        [ForeignKey("GeneralPractitionerId")]
        public Practitioner? GeneralPractitioner { get; set; }

        // Related entities
        [JsonIgnore]
        public ICollection<Condition>? Conditions { get; set; }
        [JsonIgnore]
        public ICollection<Encounter>? Encounters { get; set; }
    }
}
