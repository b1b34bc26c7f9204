/*
 * Alert list for one patient; HasAlerts is set separately, not computed from Alerts.
 */
namespace TalriTor.API.DTOs
{
    public class CdsEvaluationResultDto
    {
        public string PatientId { get; set; } = string.Empty;
        public List<CdsAlertDto> Alerts { get; set; } = new();
        public bool HasAlerts { get; set; }
    }
}
