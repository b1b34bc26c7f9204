#nullable disable
using System;

/// <summary>
/// Flat form of a service request; quantity and note are split into separate fields, and the
/// nullable members stay null when absent.
/// </summary>
public class ServiceRequestDto
{
    public string IdentifierSystem { get; set; }
    public string IdentifierValue { get; set; }
    public string Status { get; set; }
    public string Intent { get; set; }
    /// <summary>
    /// Holds a comparator symbol applied to QuantityValue; both may be null independently.
    /// </summary>
    public string QuantityComparator { get; set; }
    public decimal? QuantityValue { get; set; }
    public string QuantityUnit { get; set; }
    public string PatientId { get; set; }
    public DateTimeOffset? OccurrenceDateTime { get; set; }
    public string RequesterPractitionerId { get; set; }
    public string PatientInstruction { get; set; }
    public string NoteText { get; set; }
    public string NoteAuthorPractitionerId { get; set; }
    public DateTimeOffset? NoteTime { get; set; }
}
