/*
 * One FHIR AllergyIntolerance flattened to strings: id, name, criticality and clinical status.
 */
namespace CDS.API.Models;

public class AllergyModel
{
    public string Id { get; set; }

    public string AllergyName { get; set; }

    public string Criticality { get; set; }

    public string ClinicalStatus { get; set; }
}
