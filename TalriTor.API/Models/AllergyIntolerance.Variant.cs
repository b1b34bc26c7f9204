/*
 * Entity for one allergy or intolerance record. Status, type, criticality and substance are plain
 * strings. It has three optional links: the affected patient, a patient who asserted it and a
 * practitioner who recorded it, each joined through a string foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class AllergyIntolerance : BaseEntity
    {
        public string ClinicalStatus { get; set; }

        public string VerificationStatus { get; set; }

        public string Type { get; set; }

        public string Criticality { get; set; }

        /// <summary>
        /// Substance is the one field ValidateAndNormalizeAllergy checks; null, empty or
        /// whitespace-only text fails it.
        /// </summary>
        public string Substance { get; set; }

        public string? Reaction { get; set; }

        public string? PatientId { get; set; }
        [ForeignKey("PatientId")]
        public virtual Patient Patient { get; set; }

        public string? AsserterPatientId { get; set; }
        [ForeignKey("AsserterPatientId")]
        public virtual Patient AsserterPatient { get; set; }

        public string? RecorderPractitionerId { get; set; }
        [ForeignKey("RecorderPractitionerId")]
        public virtual Practitioner RecorderPractitioner { get; set; }
    }
}
