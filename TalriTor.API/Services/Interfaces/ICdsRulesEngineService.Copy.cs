/*
 * Contract that evaluates one patient id into a CDS result.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface ICdsRulesEngineService
{
    Task<CdsEvaluationResultDto> EvaluateAsync(string patientId);
}
