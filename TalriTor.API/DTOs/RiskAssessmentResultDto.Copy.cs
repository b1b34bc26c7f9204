/*
 * One assessment outcome; strings and the factor list default to empty instead of null.
 */
namespace TalriTor.API.DTOs;

public class RiskAssessmentResultDto
{
    public string PatientId { get; set; } = string.Empty;
    public int Score { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
    public List<string> ContributingFactors { get; set; } = new();
    public DateTime AssessedDate { get; set; }
}
