/*
 * Declares creating a care plan and fetching a patient's care plans.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface ICarePlanService
{
    Task<CarePlanResultDto> CreateAsync(CreateCarePlanRequestDto request);
    Task<List<Models.CarePlan>> GetByPatientAsync(string patientId);
}
