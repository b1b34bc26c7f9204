/*
 * Returns a new list of the same three fixed service requests on every call, without using any
 * patient data.
 */
namespace CDS.API.Services
{
    public class ServiceRequestService
    {
        public List<string> GenerateServiceRequests()
        {
            return new List<string>
            {
                "ECG",
                "HbA1c Test",
                "Cardiology Consultation"
            };
        }
    }
}
