/*
 * Holds one medication request for a patient, with the medication as code, display and name text
 * and the dosage as a single string. PatientId is the key behind the Patient navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace TalriTor.API.Models
{
    public class MedicationRequest : BaseEntity
    {

        public string Status { get; set; }

        public string Intent { get; set; }

        public string Priority { get; set; }

        public string PatientId { get; set; }
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; }

        public string MedicationCode { get; set; }

        public string MedicationDisplay { get; set; }

        public string MedicationName { get; set; }

        public string Dosage { get; set; }

        public DateTimeOffset? AuthoredOn { get; set; }
    }
}
