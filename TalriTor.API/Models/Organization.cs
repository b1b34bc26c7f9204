using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

/// <summary>
/// OrganizationId is a GUID separate from the inherited Id; the foreign keys in Patient hold
/// whichever key the model maps.
/// </summary>
public class Organization : BaseEntity
{
    [Required]
    public string OrganizationId { get; set; } = Guid.NewGuid().ToString();

    [Required]
    public string Name { get; set; } = string.Empty; // Organization Name

    [Required]
    public string Identifier { get; set; } = string.Empty; // Unique identifier

    [Required]
    public string Line { get; set; } = string.Empty; // Address Line

    [Required]
    public string City { get; set; } = string.Empty; // City

    [Required]
    public string State { get; set; } = string.Empty; // State/Province

    [Required]
    public string PostalCode { get; set; } = string.Empty; // ZIP/Postal Code

    /// <summary>
    /// Named System, so inside this class the System namespace needs the global:: prefix.
    /// </summary>
    [Required]
    public string System { get; set; } = "phone"; // Communication type (default: phone)

    [Required]
    public string Use { get; set; } = "work"; // Use type (default: work)

    [Required]
    public string Value { get; set; } = string.Empty; // Communication value

    public string? Alias { get; set; }

    // FHIR location reference (location/{LocationId})
    public string? LocationId { get; set; }

    /// <summary>
    /// Optional link; LocationId null means no location.
    /// </summary>
    [ForeignKey("LocationId")]
    public Location? Location { get; set; }

    // FHIR/Medplum fields
    public string? MedplumId { get; set; }
    public DateTime? MedplumLastSyncedAt { get; set; }

    // Identifier system of the NPI held in Identifier
    public const string NpiSystem = "http://hl7.org/fhir/sid/us-npi";

}
