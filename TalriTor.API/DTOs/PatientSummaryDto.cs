/*
 * One patient-list row: Id, name and gender default to empty, while record number and birth date
 * may be null.
 */
namespace TalriTor.API.DTOs;

public class PatientSummaryDto
{
    public string Id { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public int Age { get; set; }
    public string Gender { get; set; } = string.Empty;
    public string? MedicalRecordNumber { get; set; }
    public string? BirthDate { get; set; }
}
