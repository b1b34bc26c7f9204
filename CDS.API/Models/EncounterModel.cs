/*
 * One FHIR Encounter flattened; EncounterDate comes from the period start and is the default when
 * absent.
 */
namespace CDS.API.Models;

public class EncounterModel
{
    public string Id { get; set; }

    public string EncounterType { get; set; }

    public string Status { get; set; }

    public string Location { get; set; }

    public DateTime EncounterDate { get; set; }
}
