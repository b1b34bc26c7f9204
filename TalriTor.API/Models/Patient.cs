/*
 * Patient model mapped by Entity Framework. FHIR-style identifier, name, telecom, address, marital
 * status, contact person, photo and reference fields are stored as flat columns. Unmapped alias
 * properties let code use FirstName, LastName or DateOfBirth without extra columns. Organization
 * and general practitioner links use explicit foreign key names, and the condition and encounter
 * collections are left out of JSON output. ValidateAndNormalizePatient rejects a future birth
 * date, generates a missing record number and lowercases Gender.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace TalriTor.API.Models;

public class Patient : BaseEntity
{
    [Required]
    public string ResourceType { get; set; } = "Patient";
    /// <summary>
    /// A second GUID, generated independently of the inherited Id, so the two differ on a new
    /// instance.
    /// </summary>
    [Required]
    public string PatientId { get; set; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Required rejects an empty string in annotation validation. ValidateAndNormalizePatient
    /// replaces a blank value with "MRN-" plus eight uppercase hex digits.
    /// </summary>
    [Required]
    public string MedicalRecordNumber { get; set; } = string.Empty;
    [Required]
    public string IdentifierSystem { get; set; } = string.Empty;
    [Required]
    public string IdentifierValue { get; set; } = string.Empty;
    [Required]
    public string NameUse { get; set; } = string.Empty;
    [Required]
    public string GivenName { get; set; } = string.Empty;
    [Required]
    public string FamilyName { get; set; } = string.Empty;
    public string? Prefix { get; set; }

    /// <summary>
    /// FirstName and LastName read and write GivenName and FamilyName directly. Setting either
    /// alias changes the stored name, and neither has its own column.
    /// </summary>
    [NotMapped]
    public string FirstName { get => GivenName; set => GivenName = value; }

    [NotMapped]
    public string LastName { get => FamilyName; set => FamilyName = value; }

    [MaxLength(100)]
    public string? MedplumId { get; set; }

    public DateTime? MedplumLastSyncedAt { get; set; }

    /// <summary>
    /// Alias for BirthDate, with no column of its own.
    /// </summary>
    [NotMapped]
    public DateTime DateOfBirth { get => BirthDate; set => BirthDate = value; }

    [MaxLength(10)]
    public string? BloodGroup { get; set; }   // e.g. "O+", "A-", "B+"

    /// <summary>
    /// EmailAddressAttribute lets null through, so the field stays optional while any value given
    /// must look like an address.
    /// </summary>
    [EmailAddress] [MaxLength(200)] 
    public string? Email { get; set; }         // patient contact email
    [Required]
    public string TelecomSystem { get; set; } = "phone";
    [Required]
    public string TelecomUse { get; set; } = "work";
    [Required]
    public string TelecomValue { get; set; } = string.Empty;
    /// <summary>
    /// ValidateAndNormalizePatient trims and lowercases this, so " Male " becomes "male".
    /// </summary>
    [Required]
    public string Gender { get; set; } = string.Empty;
    /// <summary>
    /// A non-nullable DateTime always satisfies Required. An unset value stays DateTime.MinValue
    /// and passes the future-date check.
    /// </summary>
    [Required]
    public DateTime BirthDate { get; set; }
    [Required]
    public string AddressUse { get; set; } = "home";
    [Required]
    public string AddressType { get; set; } = "both";
    [Required]
    public string City { get; set; } = string.Empty;
    [Required]
    public string State { get; set; } = string.Empty;
    [Required]
    public string PostalCode { get; set; } = string.Empty;
    public string? AddressLine { get; set; }

    // Marital Status (CodeableConcept)
    public string? MaritalStatusSystem { get; set; }
    public string? MaritalStatusCode { get; set; }
    public string? MaritalStatusDisplay { get; set; }

    // Patient Contact HumanName
    public string? ContactNameUse { get; set; }
    public string? ContactPrefix { get; set; }

    // Patient Contact Telecom
    public string? ContactTelecomSystem { get; set; }
    public string? ContactTelecomUse { get; set; }
    public string? ContactTelecomValue { get; set; }

    // Patient Contact Address
    public string? ContactAddressUse { get; set; }
    public string? ContactAddressType { get; set; }
    public string? ContactAddressLine { get; set; }
    public string? ContactCity { get; set; }
    public string? ContactState { get; set; }
    public string? ContactPostalCode { get; set; }

    // Patient Contact Gender & Organization
    public string? ContactGender { get; set; }
    public string? ContactOrganizationId { get; set; }

    /// <summary>
    /// Contact and managing organization are separate foreign keys to Organization, so they may
    /// name different rows or the same one.
    /// </summary>
    [ForeignKey("ContactOrganizationId")]
    public Organization? ContactOrganization { get; set; }

    // Patient Contact Active Period
    public DateTime? ContactPeriodStart { get; set; }
    public DateTime? ContactPeriodEnd { get; set; }

    // Managing Organization
    public string? ManagingOrganizationId { get; set; }

    [ForeignKey("ManagingOrganizationId")]
    public Organization? ManagingOrganization { get; set; }

    // Patient Attachment (Photo)
    public string? PhotoContentType { get; set; }
    public string? PhotoUrl { get; set; }
    public string? PhotoTitle { get; set; }

    // General Practitioner (Reference)
    public string? GeneralPractitionerId { get; set; }

    [ForeignKey("GeneralPractitionerId")]
    public Practitioner? GeneralPractitioner { get; set; }

    // Navigation properties
    [JsonIgnore]
    public ICollection<Condition> Conditions { get; set; } = new List<Condition>();

    /// <summary>
    /// Both collections start as empty lists. JsonIgnore keeps them out of System.Text.Json output,
    /// so a Condition or Encounter whose Patient points back here is not serialized in a loop.
    /// </summary>
    [JsonIgnore]
    public ICollection<Encounter> Encounters { get; set; } = new List<Encounter>();
}
