/*
 * Answers posted for risk assessment; only Bmi is nullable, so an unanswered BMI differs from
 * zero.
 */
namespace TalriTor.API.DTOs;

public class QuestionnaireDto
{
    public bool Smoker { get; set; }
    public bool FamilyHistoryHeartDisease { get; set; }
    public double? Bmi { get; set; }
    public bool PriorHospitalization { get; set; }
    public int PainScore { get; set; }
}
