/*
 * Holds questionnaire answers: yes/no risk flags, an optional BMI and a pain score.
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
