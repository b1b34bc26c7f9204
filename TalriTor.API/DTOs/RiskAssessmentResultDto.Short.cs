/*
 * Reports one patient's risk score, level label, contributing factors and assessment time.
 */
namespace TalriTor.API.DTOs;

public class RiskAssessmentResultDto
{
    public string PatientId { get; set; } = null!;
    public int Score { get; set; }
    public string RiskLevel { get; set; } = null!;
    /// <summary>
    /// The list starts empty rather than null.
    /// </summary>
    public List<string> ContributingFactors { get; set; } = new();
    public DateTime AssessedDate { get; set; }
}
