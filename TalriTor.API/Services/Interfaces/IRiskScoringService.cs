/*
 * Contract that assesses a patient's risk from an ID and a questionnaire.
 */
using System.Threading.Tasks;
using TalriTor.API.DTOs;

namespace TalriTor.API.Services.Interfaces
{
    public interface IRiskScoringService
    {
        Task<RiskAssessmentResultDto> AssessAsync(string patientId, QuestionnaireDto questionnaire);
    }
}
