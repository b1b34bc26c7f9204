/*
 * Declares one async evaluation for a patient id, returning a result.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface ICdsRulesEngineService
{
    Task<CdsEvaluationResultDto> EvaluateAsync(string patientId);
}
