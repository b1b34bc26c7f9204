/*
 * Stored decision-support alert for one patient, naming the producing rule with its severity,
 * summary, recommendation, generation time and whether it has been actioned.
 */
using System;

namespace TalriTor.API.Models
{
    public class CdsAlert
    {
        public int Id { get; set; }
        public string PatientId { get; set; } = null!;
        public Patient? Patient { get; set; }
        public string RuleId { get; set; } = null!;
        public string Severity { get; set; } = null!;
        public string Summary { get; set; } = null!;
        public string Recommendation { get; set; } = null!;
        public DateTime GeneratedDate { get; set; }
        public bool Actioned { get; set; }
    }
}
