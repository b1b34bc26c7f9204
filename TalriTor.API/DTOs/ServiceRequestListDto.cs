/*
 * A flattened row for listing service requests that pairs the patient id with a display name.
 * Quantity and occurrence time are nullable, so a request without them still fits.
 */
using System;

namespace TalriTor.API.DTOs
{
    public class ServiceRequestListDto
    {
        public string Id { get; set; } = null!;
        public string PatientId { get; set; } = null!;
        public string PatientName { get; set; } = null!;
        public string Status { get; set; } = null!;
        public string Intent { get; set; } = null!;
        public decimal? QuantityValue { get; set; }
        public string? QuantityUnit { get; set; }
        public DateTimeOffset? OccurrenceDateTime { get; set; }
    }
}
