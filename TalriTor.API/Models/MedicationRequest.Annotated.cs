/*
 * Medication request entity for a required patient, with status, intent and priority checked
 * against fixed code lists and the medication stored as a code with an optional display.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class MedicationRequest : BaseEntity
    {
        [Required]
        [RegularExpression("active|on-hold|cancelled|completed|entered-in-error|stopped|draft")]
        public string Status { get; set; }

        [Required]
        [RegularExpression("proposal|plan|order|original-order")]
        public string Intent { get; set; }

        /// <summary>
        /// Priority has no [Required], so null or empty passes the pattern check.
        /// </summary>
        [RegularExpression("routine|urgent|asap|stat")]
        public string Priority { get; set; }

        [Required]
        public string PatientId { get; set; }
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; }

        [Required]
        [MaxLength(100)]
        public string MedicationCode { get; set; }

        [MaxLength(250)]
        public string MedicationDisplay { get; set; }
    }
}
