/*
 * Contract that evaluates one patient, given only its ID, into a result DTO.
 */
using System.Threading.Tasks;
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces
{
    public interface ICdsRulesEngineService
    {
        Task<CdsEvaluationResultDto> EvaluateAsync(string patientId);
    }
}
