/*
 * One FHIR Observation; Value is the number as text, or "systolic/diastolic" for blood pressure.
 */
namespace CDS.API.Models;

public class ObservationModel
{
    public string Id { get; set; }

    public string ObservationName { get; set; }

    public string Value { get; set; }

    public string Unit { get; set; }

    public DateTime EffectiveDate { get; set; }
}
