/*
 * Holds the coded statuses, severity and condition of a condition request, along with its dates
 * and the recorder and asserter ids; no property carries a validation attribute.
 */
using System;

namespace TalriTor.API.DTOs
{
    public class ConditionRequestDto
    {
        public string? ClinicalStatusCode { get; set; }
        public string? ClinicalStatusDisplay { get; set; }
        public string? VerificationStatusCode { get; set; }
        public string? VerificationStatusDisplay { get; set; }
        public string? SeverityCode { get; set; }
        public string? SeverityDisplay { get; set; }
        public string? ConditionCode { get; set; }
        public string? ConditionDisplay { get; set; }
        /// <summary>
        /// OnsetDateTime and RecordedDate are non-nullable, so an omitted value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime OnsetDateTime { get; set; }
        /// <summary>
        /// Null here means no abatement date was supplied.
        /// </summary>
        public DateTime? AbatementDateTime { get; set; }
        public DateTime RecordedDate { get; set; }
        public string? RecorderId { get; set; }
        public string? AsserterId { get; set; }
    }
}
