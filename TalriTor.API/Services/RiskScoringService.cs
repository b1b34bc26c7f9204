using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    public class RiskScoringService : IRiskScoringService
    {
        /// <summary>
        /// Counts the yes answers of the questionnaire and its additional factors, one point each;
        /// no question weights are used, and the BMI and pain score do not score.
        /// </summary>
        public async Task<RiskAssessmentResultDto> AssessAsync(string patientId, QuestionnaireDto questionnaire)
        {
            await Task.CompletedTask;

            var factors = typeof(QuestionnaireDto).GetProperties()
                .Where(answer => answer.PropertyType == typeof(bool) && (bool)answer.GetValue(questionnaire)!)
                .Select(answer => answer.Name)
                .Concat(questionnaire.AdditionalFactors.Where(factor => !string.IsNullOrWhiteSpace(factor)))
                .ToList();
            var score = factors.Count;

            // 0 gives Low, 1 to 2 Moderate, 3 or more High; with four yes answers the score is 4
            // and the level High.
            var riskLevel = score switch
            {
                0 => "Low",
                <= 2 => "Moderate",
                _ => "High",
            };

            return new RiskAssessmentResultDto
            {
                PatientId = patientId,
                Score = score,
                RiskLevel = riskLevel,
                ContributingFactors = factors,
                AssessedDate = DateTime.UtcNow
            };
        }
    }
}
