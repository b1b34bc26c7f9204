namespace TalriTor.API.DTOs
{
    /// <summary>
    /// AlertId is an int, so an absent link arrives as 0, not null; 0 must be read as no linked
    /// alert.
    /// </summary>
    public partial class CreateCarePlanRequestDto
    {
        // Optional link back to the CDS alert that triggered this plan
        public int AlertId { get; set; }

        /// <summary>
        /// FHIR Patient ID (logical or server) for which to create the CarePlan.
        /// </summary>
        public string? PatientId { get; set; }

        /// <summary>
        /// When true, create a paired ServiceRequest (diagnostic order) along with the CarePlan.
        /// </summary>
        public bool CreateServiceRequest { get; set; }

        // CarePlan core
        public string Status { get; set; } = "active";

        /// <summary>
        /// Status and Intent default to "active" and "plan" when the client omits them.
        /// </summary>
        public string Intent { get; set; } = "plan";

        // Optional overrides
        public string? SubjectPatientId { get; set; } // e.g. "Patient/123"
        /// <summary>
        /// These override the subject and author and take reference form such as "Patient/123",
        /// unlike PatientId, which is a bare id.
        /// </summary>
        public string? AuthorPatientId { get; set; }  // e.g. "Patient/123"

        // Optional period on CarePlan
        public DateTimeOffset? PeriodStart { get; set; }
        public DateTimeOffset? PeriodEnd { get; set; }

        // One activity
        public string? ActivityStatus { get; set; }                // "scheduled" etc.
        public DateTimeOffset? ActivityScheduledStart { get; set; }
        public DateTimeOffset? ActivityScheduledEnd { get; set; }
        /// <summary>
        /// Takes reference form such as "Practitioner/456".
        /// </summary>
        public string? ActivityPerformerPractitionerId { get; set; } // e.g. "Practitioner/456"
    }
}
