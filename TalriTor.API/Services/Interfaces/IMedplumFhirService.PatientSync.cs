/*
 * Declares the Medplum FHIR operations: reading a patient chart or the patient summary list,
 * creating, updating and deleting patients there, and pulling all remote patients as Patient
 * models.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services.Interfaces;

public interface IMedplumFhirService
{
    Task<PatientChartDto> GetPatientChartAsync(string patientId);
    Task<List<PatientSummaryDto>> GetPatientListAsync();

    // CRUD methods — return the Medplum-assigned FHIR ID where applicable
    Task<string> CreatePatientInMedplumAsync(Patient patient);
    Task UpdatePatientInMedplumAsync(Patient patient);
    Task DeletePatientInMedplumAsync(string medplumId);
    Task<List<Patient>> PullAllPatientsFromMedplumAsync();
}
