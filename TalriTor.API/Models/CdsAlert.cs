/*
 * Decision-support alert for one patient and the RuleId that raised it. It uses an integer key
 * instead of deriving from BaseEntity. Severity defaults to "warning", and Actioned starts false.
 */
namespace TalriTor.API.Models;

public class CdsAlert
{
    public int Id { get; set; }
    public string PatientId { get; set; } = string.Empty;
    public string RuleId { get; set; } = string.Empty;
    public string Severity { get; set; } = "warning";
    public string Summary { get; set; } = string.Empty;
    public string Recommendation { get; set; } = string.Empty;
    public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;
    public bool Actioned { get; set; } = false;
    public Patient? Patient { get; set; }
}
