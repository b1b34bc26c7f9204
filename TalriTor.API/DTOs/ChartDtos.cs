/*
 * Flat chart rows in which every field is nullable, so a row can be built even when a field is
 * absent. Dates stay as text, and an observation keeps its numeric value and its unit in separate
 * fields.
 */
namespace TalriTor.API.DTOs;

/// <summary>
/// Rows of a patient's chart as read from the record server (PatientChartDto's lists).
/// </summary>
public class ConditionDto
{
    public string? Id { get; set; }
    public string? ClinicalStatus { get; set; }
    public string? Code { get; set; }
    public string? Display { get; set; }
    public string? OnsetDateTime { get; set; }
}

public class ObservationDto
{
    public string? Id { get; set; }
    public string? Code { get; set; }
    public string? Display { get; set; }
    public string? EffectiveDateTime { get; set; }
    public double? ValueQuantity { get; set; }
    public string? ValueUnit { get; set; }
}

public class AllergyDto
{
    public string? Id { get; set; }
    public string? ClinicalStatus { get; set; }
    public string? Substance { get; set; }
}

public class MedicationDto
{
    public string? Id { get; set; }
    public string? Status { get; set; }
    public string? Medication { get; set; }
}

/// <summary>
/// It declares no members, so it serializes as an empty object.
/// </summary>
public class ChartEncounterDto
{
}
