using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models;

/// <summary>
/// Required string fields start as empty strings, which meet the non-null database rule but not the
/// data-annotation Required check, which rejects empty strings.
/// </summary>
public class Location : BaseEntity
{
    [Required]
    public string LocationId { get; set; } = Guid.NewGuid().ToString();

    [Required]
    public string ResourceType { get; set; } = "Location";

    [Required]
    public string IdentifierSystem { get; set; } = string.Empty;

    [Required]
    public string IdentifierValue { get; set; } = string.Empty;

    [Required]
    public string Status { get; set; } = "active"; // Default value for `status`

    [Required]
    public string Name { get; set; } = string.Empty;

    public string? OperationalStatusSystem { get; set; }
    public string? OperationalStatusCode { get; set; }
    public string? OperationalStatusDisplay { get; set; }
    public string? Description { get; set; }
    public string? TypeSystem { get; set; }
    public string? TypeCode { get; set; }
    public string? TypeDisplay { get; set; }

    [Required]
    public string City { get; set; } = string.Empty;

    /// <summary>
    /// Not marked Required, unlike the other address fields, so an empty state is allowed.
    /// </summary>
    public string State { get; set; } = string.Empty; // Optional field

    [Required]
    public string PostalCode { get; set; } = string.Empty;

    [Required]
    public string AddressUse { get; set; } = "work"; // Default value for `use`

    [Required]
    public string AddressType { get; set; } = "postal"; // Default value for `type`

    // Geo coordinates — FHIR Location.position property
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }

    /// <summary>
    /// Unlike the other defaulted fields, Mode is not marked Required.
    /// </summary>
    public string Mode { get; set; } = "instance"; // Default value for `mode`

    [Required]
    public string TelecomSystem { get; set; } = "phone"; // Default value for `system`

    [Required]
    public string TelecomUse { get; set; } = "work"; // Default value for `use`

    [Required]
    public string TelecomValue { get; set; } = string.Empty;

    // Navigation properties

    public ICollection<Organization>? Organizations { get; set; } // Collection of organizations associated with this location

}
