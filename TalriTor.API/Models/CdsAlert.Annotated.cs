/*
 * Decision-support alert raised for a patient by a rule, holding severity, summary, an optional
 * recommendation and when it was generated; Actioned starts false.
 */
#nullable enable
using System;
using System.Text.Json.Serialization;

namespace TalriTor.API.Models
{
    public class CdsAlert
    {
        public int Id { get; set; }
        public string PatientId { get; set; } = string.Empty;
        public Patient? Patient { get; set; }
        public string RuleId { get; set; } = string.Empty;
        public string Severity { get; set; } = string.Empty;
        public string Summary { get; set; } = string.Empty;
        public string? Recommendation { get; set; }
        public DateTime GeneratedDate { get; set; }
        public bool Actioned { get; set; } = false;
    }
}
