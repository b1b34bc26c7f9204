/*
 * Outcome of one patient's risk assessment: a level label, a numeric score, the contributing
 * factors and the assessment time.
 */
using System.Collections.Generic;

namespace TalriTor.API.DTOs
{
    public class RiskAssessmentResultDto
    {
        public string PatientId { get; set; } = string.Empty;
        public string RiskLevel { get; set; } = string.Empty;
        public int Score { get; set; }
        public List<string> ContributingFactors { get; set; } = new();
        public System.DateTime AssessedDate { get; set; }
    }
}
