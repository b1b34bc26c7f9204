/*
 * Read-only snapshot of one patient for a chart screen. It combines flattened demographic fields,
 * one coded marital status, one contact person and several references held as plain id strings. It
 * also carries lists of conditions, allergies, medications, observations, encounters and care
 * plans, plus ready-made validation notes. Several FHIR-style code fields start with defaults, so
 * a chart built without them still shows typical values instead of blanks. Required identity
 * strings default to empty rather than null. Optional or extended data is nullable, so code
 * reading it must allow for null.
 */
namespace TalriTor.API.DTOs;

/// <summary>
/// High-level snapshot of a patient (chart + validations).
/// </summary>
public class PatientChartDto
{
    // Base identity
    public string PatientId { get; set; } = string.Empty;   // DB PK
    public string FullName { get; set; } = string.Empty;
    /// <summary>
    /// Age is a stored field set independently; nothing here derives it from BirthDate, so the two
    /// can disagree if only one is set.
    /// </summary>
    public int Age { get; set; }

    public string MedicalRecordNumber { get; set; } = string.Empty;
    public string IdentifierSystem { get; set; } = string.Empty;
    public string IdentifierValue { get; set; } = string.Empty;

    public string? Prefix { get; set; }
    public string NameUse { get; set; } = string.Empty;
    public string GivenName { get; set; } = string.Empty;
    public string FamilyName { get; set; } = string.Empty;

    /// <summary>
    /// Telecom defaults to a work phone, so leaving these unset still yields a complete coding.
    /// </summary>
    public string TelecomSystem { get; set; } = "phone";
    public string TelecomUse { get; set; } = "work";
    public string TelecomValue { get; set; } = string.Empty;

    public string Gender { get; set; } = string.Empty;
    /// <summary>
    /// Non-nullable; a chart built without a birth date shows DateTime.MinValue.
    /// </summary>
    public DateTime BirthDate { get; set; }

    public string? BloodGroup { get; set; }

    /// <summary>
    /// Address defaults to a home address used as both postal and physical.
    /// </summary>
    public string AddressUse { get; set; } = "home";
    public string AddressType { get; set; } = "both";
    public string? AddressLine { get; set; }
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;

    public string? Email { get; set; }

    // Coding systems / values for core identifiers & codeable concepts
    public string? MaritalStatusSystem { get; set; }  // e.g. http://terminology.hl7.org/CodeSystem/v3-MaritalStatus
    public string? MaritalStatusCode { get; set; }    // M/S/W/D/L…
    public string? MaritalStatusDisplay { get; set; } // "Married", ...

    // Extended contact / care context
    public string? ContactNameUse { get; set; }         // official / spouse / emergency
    /// <summary>
    /// All contact person fields are nullable, because a patient may have no contact at all.
    /// </summary>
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
    /// The contact period can be open-ended on either side, since both bounds are nullable.
    /// </summary>
    public DateTime? ContactPeriodStart { get; set; }
    public DateTime? ContactPeriodEnd { get; set; }

    /// <summary>
    /// References to other resources are held as bare id strings, not typed references.
    /// </summary>
    public string? ManagingOrganizationId { get; set; }
    public string? PhotoContentType { get; set; }
    public string? PhotoUrl { get; set; }
    public string? PhotoTitle { get; set; }
    public string? GeneralPractitionerId { get; set; }

    // Clinical snapshot collections
    public List<ConditionDto> Conditions { get; set; } = new();
    /// <summary>
    /// Like Conditions, every collection starts as an empty list, so callers can enumerate them
    /// without null checks.
    /// </summary>
    public List<AllergyDto> Allergies { get; set; } = new();
    public List<MedicationDto> Medications { get; set; } = new();
    public List<ObservationDto> Observations { get; set; } = new();
    public List<ChartEncounterDto> Encounters { get; set; } = new();
    public List<CarePlanDto> CarePlans { get; set; } = new();

    // Simple validation messages the front-end can show straight away
    public List<string> ValidationNotes { get; set; } = new();
}
