using System.Text.Json;
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    public class RiskScoringService : IRiskScoringService
    {
        /// <summary>
        /// Counts answers reading "true" or "yes" in any case, one point each; no question weights
        /// are used.
        /// </summary>
        public async Task<RiskAssessmentResultDto> AssessAsync(string patientId, QuestionnaireDto questionnaire)
        {
            await Task.CompletedTask;

            var score = 0;
            foreach (var answer in questionnaire.Answers)
            {
                if (answer is null)
                {
                    continue;
                }

                // Only the first non-null answer field is used; a false boolean yields "False" and
                // scores nothing, and dates never score.
                var answerValue = answer.AnswerBoolean?.ToString()
                    ?? answer.AnswerString
                    ?? answer.AnswerInteger?.ToString()
                    ?? answer.AnswerDate?.ToShortDateString()
                    ?? answer.AnswerDateTime?.ToString("O")
                    ?? "";

                if (string.Equals(answerValue, "true", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(answerValue, "yes", StringComparison.OrdinalIgnoreCase))
                {
                    score += 1;
                }
            }

            // 0 gives Low, 1 to 2 Moderate, 3 or more High; with four yes answers the score is 4
            // and the level High.
            var riskLevel = score switch
            {
                0 => "Low",
                <= 2 => "Moderate",
                _ => "High",
            };

            var disclaimer = "This result is for clinical decision support and does not replace professional medical advice, diagnosis, or treatment.";
            // Matches the exact strings produced by the switch above, so renaming a level there
            // changes the follow-up chosen here.
            var followUp = riskLevel switch
            {
                "High" => "Recommend clinician review within 48 hours.",
                "Moderate" => "Recommend follow-up within 1 business day.",
                _ => "Monitor and reassess at standard intervals.",
            };

            return new RiskAssessmentResultDto(
                PatientId: patientId,
                ScreeningType: questionnaire.ScreeningType,
                Score: score,
                RiskLevel: riskLevel,
                Disclaimer: disclaimer,
                FollowUpRecommendation: followUp
            );
        }
    }
}
