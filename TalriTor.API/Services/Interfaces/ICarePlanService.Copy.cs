/*
 * Contract to create a care plan and fetch a patient's CarePlan models.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services.Interfaces;

public interface ICarePlanService
{
    Task<CarePlanResultDto> CreateAsync(CreateCarePlanRequestDto request);
    Task<List<CarePlan>> GetByPatientAsync(string patientId);
}
