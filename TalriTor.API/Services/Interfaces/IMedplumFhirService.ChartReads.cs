/*
 * Read-only contract returning the patient summary list and one patient's chart.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface IMedplumFhirService
{
    Task<List<PatientSummaryDto>> GetPatientListAsync();
    Task<PatientChartDto> GetPatientChartAsync(string patientId);
}
