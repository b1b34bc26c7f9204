/*
 * Returns the same three service requests on every call, in a new list each time; nothing depends
 * on the patient.
 */
namespace CDS.API.Services;

public class ServiceRequestService
{
    public List<string>
        GenerateServiceRequests()
    {
        var serviceRequests =
            new List<string>();

        serviceRequests.Add(
            "HbA1c Testing"
        );

        serviceRequests.Add(
            "Cardiology Consultation"
        );

        serviceRequests.Add(
            "Hypertension Management Program"
        );

        return serviceRequests;
    }
}
