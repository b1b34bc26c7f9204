using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Turns stored rows into the DTOs that the controllers return.
    /// </summary>
    public partial class DtoMapper
    {
        public CdsAlertDto ToDto(CdsAlert alert) => new()
        {
            Id = alert.Id,
            RuleId = alert.RuleId,
            Severity = alert.Severity,
            Summary = alert.Summary,
            Recommendation = alert.Recommendation
        };

        public List<CdsAlertDto> MapCdsAlerts(IEnumerable<CdsAlert> alerts) => alerts.Select(ToDto).ToList();
    }
}
