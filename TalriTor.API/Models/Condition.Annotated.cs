/*
 * Condition entity flattening one coded diagnosis per row: identifier, clinical and verification
 * status, category, severity and condition code are each stored as separate code and display
 * columns, linked to a required patient and to two practitioners, the recorder and the asserter.
 * Onset and recorded times are required, abatement optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models;

    public class Condition : BaseEntity
    {
        /// <summary>
        /// Initialized with null! only to satisfy nullable analysis; the runtime value is null
        /// until set, which [Required] rejects.
        /// </summary>
        [Required]
        public string ConditionId { get; set; } = null!;

        [Required]
        public string ResourceType { get; set; } = null!;

        // Identifier
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }

        // Clinical Status
        [Required]
        public string ClinicalStatusCode { get; set; } = null!;
        [Required]
        public string ClinicalStatusDisplay { get; set; } = null!;

        // Verification Status
        [Required]
        public string VerificationStatusCode { get; set; } = null!;
        [Required]
        public string VerificationStatusDisplay { get; set; } = null!;

        // Category
        public string? CategorySystem { get; set; }
        public string? CategoryCode { get; set; }
        public string? CategoryDisplay { get; set; }

        // Severity
        [Required]
        public string SeverityCode { get; set; } = null!;
        [Required]
        public string SeverityDisplay { get; set; } = null!;

        // Condition Code
        [Required]
        public string ConditionCode { get; set; } = null!;
        [Required]
        public string ConditionDisplay { get; set; } = null!;

        // Patient
        [Required]
        public string PatientId { get; set; } = null!;
        [ForeignKey("PatientId")]
        public Patient Patient { get; set; } = null!;

        // Timing
        [Required]
        public DateTime OnsetDateTime { get; set; }
        /// <summary>
        /// Null means no abatement time is recorded.
        /// </summary>
        public DateTime? AbatementDateTime { get; set; }
        [Required]
        public DateTime RecordedDate { get; set; }

        // Recorder
        [Required]
        public string RecorderId { get; set; } = null!;
        [ForeignKey("RecorderId")]
        public Practitioner Recorder { get; set; } = null!;

        // Asserter
        [Required]
        public string AsserterId { get; set; } = null!;
        /// <summary>
        /// Recorder and Asserter both reference Practitioner; each ForeignKey ties its navigation
        /// to a distinct id column, giving two separate relationships to the same table.
        /// </summary>
        [ForeignKey("AsserterId")]
        public Practitioner Asserter { get; set; } = null!;
    }
