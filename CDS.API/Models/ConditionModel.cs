/*
 * One FHIR Condition flattened; RecordedDate is DateTime's default when the date is missing or
 * unparsable.
 */
namespace CDS.API.Models;

public class ConditionModel
{
    public string Id { get; set; }

    public string ConditionName { get; set; }

    public string ClinicalStatus { get; set; }

    public string VerificationStatus { get; set; }

    public DateTime RecordedDate { get; set; }
}
