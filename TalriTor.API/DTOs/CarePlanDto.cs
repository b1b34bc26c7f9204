/*
 * Two care plan shapes. CarePlanDto describes a plan with a single activity flattened into plain
 * properties. CarePlanResultDto reports the stored plan's id and status, plus an optional service
 * request id.
 */
namespace TalriTor.API.DTOs
{
    public class CarePlanDto
    {
        public string? Id { get; set; }
        public string? Title { get; set; }
        public string Status { get; set; } = string.Empty;

        public string Intent { get; set; } = string.Empty;

        public DateTimeOffset? PeriodStart { get; set; }
        public DateTimeOffset? PeriodEnd { get; set; }

        // One activity (simplified)
        public string? ActivityStatus { get; set; }
        public DateTimeOffset? ActivityScheduledStart { get; set; }
        public DateTimeOffset? ActivityScheduledEnd { get; set; }
        public string? ActivityPerformerPractitionerId { get; set; }
    }

    public class CarePlanResultDto
    {
        public string CarePlanId { get; set; } = string.Empty;

        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Nullable; it holds a value only when a service request id has been set.
        /// </summary>
        public string? ServiceRequestId { get; set; }
    }
}
