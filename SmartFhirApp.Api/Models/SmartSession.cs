/*
 * What a finished launch leaves: the token, the FHIR server, the patient and an expiry;
 * SmartLaunchService caches it until ExpiresAt.
 */
namespace SmartFhirApp.Api.Models;

public class SmartSession
{
    public string AccessToken { get; set; } = string.Empty;
    public string FhirBaseUrl { get; set; } = string.Empty;
    public string PatientId { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
}
