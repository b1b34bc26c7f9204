/*
 * Location entity with one flattened identifier, address, telecom entry and optional type,
 * operational status and coordinates, plus a navigation to the organizations tied to it. Required
 * string fields start as null at runtime, so validation rejects any left unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models;

public class Location : BaseEntity
{
    [Required]
    public string LocationId { get; set; } = null!;

    [Required]
    public string ResourceType { get; set; } = null!;

    // Identifier
    [Required]
    public string IdentifierSystem { get; set; } = null!;
    [Required]
    public string IdentifierValue { get; set; } = null!;

    // Status
    [Required]
    public string Status { get; set; } = null!;

    // Operational Status
    public string? OperationalStatusSystem { get; set; }
    public string? OperationalStatusCode { get; set; }
    public string? OperationalStatusDisplay { get; set; }

    // Name and Description
    [Required]
    public string Name { get; set; } = null!;
    public string? Description { get; set; }

    // Address
    [Required]
    public string City { get; set; } = null!;
    /// <summary>
    /// State is the only optional address part; City, PostalCode, use and type are required.
    /// </summary>
    public string? State { get; set; }
    [Required]
    public string PostalCode { get; set; } = null!;
    [Required]
    public string AddressUse { get; set; } = null!;
    [Required]
    public string AddressType { get; set; } = null!;

    // Mode
    public string? Mode { get; set; }

    // Type
    public string? TypeSystem { get; set; }
    public string? TypeCode { get; set; }
    public string? TypeDisplay { get; set; }

    // Telecom
    [Required]
    public string TelecomSystem { get; set; } = null!;
    [Required]
    public string TelecomUse { get; set; } = null!;
    /// <summary>
    /// Only one contact point is stored: system, use and value are all required.
    /// </summary>
    [Required]
    public string TelecomValue { get; set; } = null!;

    // Position
    public double? Latitude { get; set; }
    /// <summary>
    /// Latitude and Longitude are independently nullable and carry no range check here.
    /// </summary>
    public double? Longitude { get; set; }

    // Navigation
    public ICollection<Organization>? Organizations { get; set; }
}
