/*
 * One FHIR MedicationRequest: medication name, status and the first dosage instruction's text.
 */
namespace CDS.API.Models;

public class MedicationModel
{
    public string Id { get; set; }

    public string MedicationName { get; set; }

    public string Status { get; set; }

    public string Dosage { get; set; }
}
