/*
 * An alert as DtoMapper returns it: a numeric id, rule id, severity, summary and recommendation,
 * without CdsAlertRequestDto's Actioned flag.
 */
namespace TalriTor.API.DTOs
{
    public class CdsAlertDto
    {
        public int Id { get; set; }
        public string RuleId { get; set; } = string.Empty;
        public string Severity { get; set; } = string.Empty;
        public string Summary { get; set; } = string.Empty;
        public string Recommendation { get; set; } = string.Empty;
    }
}
