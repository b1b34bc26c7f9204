/*
 * Holds one FHIR Encounter flattened into columns. Each coded element (class, type, service type,
 * priority) becomes a system, code and display triple, and the patient link is a string key. Only
 * one status-history entry and one class-history entry fit, each stored as a value with its own
 * start and end.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class Encounter : BaseEntity {
        // FHIR Fields
        public string EncounterId { get; set; }
        public string ResourceType { get; set; }
        public string IdentifierSystem { get; set; }
        public string IdentifierValue { get; set; }
        public string Status { get; set; }
        public string ClassSystem { get; set; }
        public string ClassCode { get; set; }
        public string ClassDisplay { get; set; }
        public string EncounterType { get; set; }
        public string Reason { get; set; }
        public DateTimeOffset? EncounterDate { get; set; }

        public string StatusHistory { get; set; }
        public DateTime? StatusHistoryStart { get; set; }
        public DateTime? StatusHistoryEnd { get; set; }

        public string ClassHistorySystem { get; set; }
        public string ClassHistoryCode { get; set; }
        public string ClassHistoryDisplay { get; set; }
        public DateTime? ClassHistoryStart { get; set; }
        public DateTime? ClassHistoryEnd { get; set; }

        public string TypeSystem { get; set; }
        public string TypeCode { get; set; }
        public string TypeDisplay { get; set; }

        public string ServiceTypeSystem { get; set; }
        public string ServiceTypeCode { get; set; }
        public string ServiceTypeDisplay { get; set; }

        public string PrioritySystem { get; set; }
        public string PriorityCode { get; set; }
        public string PriorityDisplay { get; set; }

        // References
        public string PatientId { get; set; }
        /// <summary>
        /// The attribute binds the Patient navigation to the PatientId string above, so the key
        /// column and the navigation describe a single relationship.
        /// </summary>
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; }

        // FHIR Period Dates
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
    }
}
