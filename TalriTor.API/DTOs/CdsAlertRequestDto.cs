namespace TalriTor.API.DTOs
{
    /// <summary>
    /// An alert entered or edited by hand; the fields are those of the stored CdsAlert.
    /// </summary>
    public class CdsAlertRequestDto
    {
        public string RuleId { get; set; } = string.Empty;
        public string Severity { get; set; } = "warning";
        public string Summary { get; set; } = string.Empty;
        public string Recommendation { get; set; } = string.Empty;
        public bool Actioned { get; set; }
    }
}
