/*
 * Medication request model with free-text status, intent, priority and dosage, a coded medication
 * and an optional patient link.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

public class MedicationRequest : BaseEntity
{
    // FHIR MedicationRequest fields
    public string? Status { get; set; }
    /// <summary>
    /// ValidateAndNormalizeMedication fills a blank Intent with "order" and a blank Status with
    /// "active".
    /// </summary>
    public string? Intent { get; set; }
    public string? Priority { get; set; }

    // Relationship with Patient
    public string? PatientId { get; set; }

    [ForeignKey("PatientId")]
    public virtual Patient? Patient { get; set; }

    public string? MedicationCode { get; set; }
    public string? MedicationDisplay { get; set; }
    public string? MedicationName { get; set; }
    public string? Dosage { get; set; }
    public DateTimeOffset? AuthoredOn { get; set; }
}
