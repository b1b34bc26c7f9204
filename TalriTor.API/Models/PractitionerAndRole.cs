/*
 * Entity classes for a practitioner and for the roles that tie a practitioner to an organization
 * and a location, with data-annotation attributes that drive validation and column mapping. A
 * practitioner holds collections of patients, conditions and roles. Each role refers to its
 * practitioner, organization and location through string key properties named in its ForeignKey
 * attributes. Both classes give their string identifier a fresh GUID on construction. Several
 * required strings start empty, so validation rejects a new object until those fields are filled.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class Practitioner : BaseEntity
{
    public string? MedplumId { get; set; } = null;
    public DateTime? MedplumLastSyncedAt { get; set; } = null;
    public string? Prefix { get; set; } = null;
    public string? Suffix { get; set; } = null;
    public string? AddressLine1 { get; set; } = null;
    public string? AddressLine2 { get; set; } = null;
    [Required]
    public DateTime BirthDate { get; set; }
    public string? PhotoContentType { get; set; } = null;
    public string? PhotoUrl { get; set; } = null;
    public string? PhotoTitle { get; set; } = null;
    public string? QualificationSystem { get; set; } = null;
    public string? QualificationCode { get; set; } = null;
    public string? QualificationDisplay { get; set; } = null;
    public DateTime? QualificationStart { get; set; } = null;
    public DateTime? QualificationEnd { get; set; } = null;
    public string? CommunicationCode { get; set; } = null;
    public string? CommunicationDisplay { get; set; } = null;
    [Required]
    public string PractitionerId { get; set; } = Guid.NewGuid().ToString();
    [Required]
    public string ResourceType { get; set; } = "Practitioner";
    public string IdentifierSystem { get; set; } = string.Empty;
    public string IdentifierValue { get; set; } = string.Empty;
    public string NameUse { get; set; } = string.Empty;
    [Required]
    public string GivenName { get; set; } = string.Empty;
    [Required]
    public string FamilyName { get; set; } = string.Empty;
    [Required]
    public string TelecomSystem { get; set; } = "phone";
    [Required]
    public string TelecomUse { get; set; } = "work";
    [Required]
    public string TelecomValue { get; set; } = string.Empty;
    [Required]
    public string AddressUse { get; set; } = "work";
    [Required]
    public string AddressType { get; set; } = "both";
    [Required]
    public string City { get; set; } = string.Empty;
    [Required]
    public string State { get; set; } = string.Empty;
    [Required]
    public string PostalCode { get; set; } = string.Empty;
    [Required]
    public string Gender { get; set; } = string.Empty;
    [NotMapped]
    public string FirstName { get => GivenName; set => GivenName = value; }
    [NotMapped]
    public string LastName { get => FamilyName; set => FamilyName = value; }
    [NotMapped]
    public string Phone { get => TelecomValue; set => TelecomValue = value; }
    // Staff record: licence, work and notification settings
    public string? License { get; set; }
    public List<string> Qualifications { get; set; } = new();
    public bool LicenseValid { get; set; }
    public DateTime? LicenseExpiry { get; set; }
    public string? Status { get; set; }
    public string? Role { get; set; }
    public string? Department { get; set; }
    public string? Email { get; set; }
    public int AssignedPatients { get; set; }
    public bool MfaEnabled { get; set; }
    public string? PreferredChannel { get; set; }
    public DateTime? LastLogin { get; set; }
    public bool NotifyDrPerforms { get; set; }
    public bool NotifyCriticalLab { get; set; }
    public bool NotifyCdsAlert { get; set; }
    public bool NotifyPatientFollowup { get; set; }
    // Navigation properties
    public ICollection<Patient> Patients { get; set; } = new List<Patient>();
    public ICollection<Condition> RecordedConditions { get; set; } = new List<Condition>();
    public ICollection<Condition> AssertedConditions { get; set; } = new List<Condition>();
    public ICollection<PractitionerRole> PractitionerRoles { get; set; } = new List<PractitionerRole>();
}

public class PractitionerRole : BaseEntity
{
    [Required]
    public DateTime PeriodStart { get; set; }
    [Required]
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// The attribute names the string PractitionerId property below as this navigation's key; the
    /// same pattern ties Organization and Location to OrganizationId and LocationId.
    /// </summary>
    [ForeignKey("PractitionerId")]
    public Practitioner Practitioner { get; set; } = default!;
    [ForeignKey("OrganizationId")]
    public Organization Organization { get; set; } = default!;
    public string? SpecialtyCode { get; set; } = null;
    public string? SpecialtyDisplay { get; set; } = null;
    [ForeignKey("LocationId")]
    public Location Location { get; set; } = default!;
    /// <summary>
    /// Unlike the other ids, this one is optional and has no navigation or ForeignKey attribute.
    /// </summary>
    public string? HealthcareServiceId { get; set; } = null;
    public string? NotAvailableDescription { get; set; } = null;
    public DateTime? NotAvailableStart { get; set; } = null;
    public DateTime? NotAvailableEnd { get; set; } = null;
    [Required]
    public string PractitionerRoleId { get; set; } = Guid.NewGuid().ToString();
    [Required]
    public string ResourceType { get; set; } = "PractitionerRole";
    public string IdentifierSystem { get; set; } = string.Empty;
    public string IdentifierValue { get; set; } = string.Empty;
    [Required]
    public string PractitionerId { get; set; } = string.Empty;
    [Required]
    public string OrganizationId { get; set; } = string.Empty;
    [Required]
    public string RoleSystem { get; set; } = string.Empty;
    [Required]
    public string RoleCode { get; set; } = string.Empty;
    [Required]
    public string RoleDisplay { get; set; } = string.Empty;
    [Required]
    public string LocationId { get; set; } = string.Empty;
    [Required]
    public string TelecomSystem { get; set; } = "phone";
    [Required]
    public string TelecomUse { get; set; } = "work";
    [Required]
    public string TelecomValue { get; set; } = string.Empty;
}
