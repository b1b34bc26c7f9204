/*
 * Declares a care-plan contract: build a plan from a request DTO, or list one patient's plans by
 * ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services.Interfaces
{
    public interface ICarePlanService
    {
        Task<CarePlanResultDto> CreateAsync(CreateCarePlanRequestDto request);
        Task<List<CarePlan>> GetByPatientAsync(string patientId);
    }
}
