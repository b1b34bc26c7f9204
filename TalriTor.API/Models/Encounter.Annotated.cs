/*
 * Encounter entity holding one visit for a required patient with a required status, class and
 * period; history, type, service type and priority are stored as optional flattened columns.
 * Status and class history each keep a single entry with its own start and end rather than a list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class Encounter : BaseEntity
{
    [Required]
    public string EncounterId { get; set; } = null!;

    [Required]
    public string ResourceType { get; set; } = null!;

    // Identifier
    public string? IdentifierSystem { get; set; }
    public string? IdentifierValue { get; set; }

    // Status
    [Required]
    public string Status { get; set; } = null!;

    // Class
    [Required]
    public string ClassSystem { get; set; } = null!;
    [Required]
    public string ClassCode { get; set; } = null!;
    [Required]
    public string ClassDisplay { get; set; } = null!;

    // Status History
    public string? StatusHistory { get; set; }
    /// <summary>
    /// These bound the single StatusHistory entry; either may be null.
    /// </summary>
    public DateTime? StatusHistoryStart { get; set; }
    public DateTime? StatusHistoryEnd { get; set; }

    // Class History
    public string? ClassHistorySystem { get; set; }
    public string? ClassHistoryCode { get; set; }
    public string? ClassHistoryDisplay { get; set; }
    public DateTime? ClassHistoryStart { get; set; }
    public DateTime? ClassHistoryEnd { get; set; }

    // Type
    public string? TypeSystem { get; set; }
    public string? TypeCode { get; set; }
    public string? TypeDisplay { get; set; }

    // Service Type
    public string? ServiceTypeSystem { get; set; }
    public string? ServiceTypeCode { get; set; }
    public string? ServiceTypeDisplay { get; set; }

    // Priority
    public string? PrioritySystem { get; set; }
    public string? PriorityCode { get; set; }
    public string? PriorityDisplay { get; set; }

    // Patient
    [Required]
    public string PatientId { get; set; } = null!;
    /// <summary>
    /// Patient is loaded through PatientId; both are required, so an encounter must always name its
    /// patient.
    /// </summary>
    [ForeignKey("PatientId")]
    public Patient Patient { get; set; } = null!;

    // Timing
    [Required]
    public DateTime PeriodStart { get; set; }
    /// <summary>
    /// Both bounds are non-nullable; ordering between them is not checked in this class.
    /// </summary>
    [Required]
    public DateTime PeriodEnd { get; set; }
}
