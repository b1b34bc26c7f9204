/*
 * Declares an async assessment that takes a patient id and questionnaire.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface IRiskScoringService
{
    Task<RiskAssessmentResultDto> AssessAsync(string patientId, QuestionnaireDto questionnaire);
}
