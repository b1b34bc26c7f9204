/*
 * Carries one patient's chart: identity fields, lists of clinical records typed by the Models
 * namespace, and validation notes. Every string and list starts empty rather than null, except
 * MedicalRecordNumber, so readers can iterate without null checks.
 */
using TalriTor.API.Models;

namespace TalriTor.API.DTOs;

public class PatientChartDto
{
    public string PatientId { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public int Age { get; set; }
    public string Gender { get; set; } = string.Empty;
    public string? MedicalRecordNumber { get; set; }
    public List<Condition> Conditions { get; set; } = new();
    public List<Observation> Observations { get; set; } = new();
    public List<AllergyIntolerance> Allergies { get; set; } = new();
    public List<MedicationRequest> Medications { get; set; } = new();
    public List<Encounter> Encounters { get; set; } = new();
    public List<string> ValidationNotes { get; set; } = new();
}
