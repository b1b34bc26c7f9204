using System.Text.Json.Nodes;
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

/// <summary>
/// Fetches FHIR resources from the patient's FHIR server using the SMART session's access token.
/// </summary>
public interface IFhirService
{
    /// <summary>
    /// Both methods may return null; the controller passes the result straight to FhirBundleMapper.
    /// </summary>
    Task<JsonNode?> FetchPatientEverythingAsync(SmartSession session);
    Task<JsonNode?> FetchResourceTypeAsync(SmartSession session, string resourceType, string patientId);
}
