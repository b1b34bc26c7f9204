/*
 * Contract that scores a patient's questionnaire into a risk assessment.
 */
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces;

public interface IRiskScoringService
{
    Task<RiskAssessmentResultDto> AssessAsync(string patientId, QuestionnaireDto questionnaire);
}
