/*
 * Bound from the "Medplum" configuration section; Program reads BaseUrl and AccessToken to set up
 * FhirService's HTTP client.
 */
namespace CDS.API.Models;

public class MedplumSettings
{
    public string BaseUrl { get; set; }

    public string AccessToken { get; set; }

    public string TokenUrl { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string RedirectUri { get; set; }
}
