/*
 * Encounter model mapped by Entity Framework. Class, type, service type, priority and history
 * codings are flattened into separate system/code/display columns. The patient link is optional.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class Encounter : BaseEntity
{
    /// <summary>
    /// Generated independently of the inherited Id, so the two values differ on a new instance.
    /// </summary>
    public string EncounterId { get; set; } = Guid.NewGuid().ToString();
    public string ResourceType { get; set; } = "Encounter";
    public string? IdentifierSystem { get; set; }
    public string? IdentifierValue { get; set; }
    public string? Status { get; set; }
    public string? ClassSystem { get; set; }
    public string? ClassCode { get; set; }
    public string? ClassDisplay { get; set; }
    public string? EncounterType { get; set; }
    public string? Reason { get; set; }
    public DateTimeOffset? EncounterDate { get; set; }
    /// <summary>
    /// One string plus one start/end pair, so these columns hold a single status-history entry. The
    /// class history fields below likewise hold one entry.
    /// </summary>
    public string? StatusHistory { get; set; }
    public DateTime? StatusHistoryStart { get; set; }
    public DateTime? StatusHistoryEnd { get; set; }
    public string? ClassHistorySystem { get; set; }
    public string? ClassHistoryCode { get; set; }
    public string? ClassHistoryDisplay { get; set; }
    public DateTime? ClassHistoryStart { get; set; }
    public DateTime? ClassHistoryEnd { get; set; }
    public string? TypeSystem { get; set; }
    public string? TypeCode { get; set; }
    public string? TypeDisplay { get; set; }
    public string? ServiceTypeSystem { get; set; }
    public string? ServiceTypeCode { get; set; }
    public string? ServiceTypeDisplay { get; set; }
    public string? PrioritySystem { get; set; }
    public string? PriorityCode { get; set; }
    public string? PriorityDisplay { get; set; }

    // Relationship with Patient
    public string? PatientId { get; set; }

    [ForeignKey("PatientId")]
    public virtual Patient? Patient { get; set; }

    /// <summary>
    /// Both ends are non-nullable. ValidateAndNormalizeEncounter throws only when start is after
    /// end, so an equal or never-set pair passes.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }

}
