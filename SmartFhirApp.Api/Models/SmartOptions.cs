namespace SmartFhirApp.Api.Models;

/// <summary>
/// Bound from the "Smart" section of the settings.
/// </summary>
public class SmartOptions
{
    public string ClientId { get; set; } = string.Empty;
    /// <summary>
    /// Sent with the code exchange when set (a confidential client).
    /// </summary>
    public string? ClientSecret { get; set; }
    public string RedirectUri { get; set; } = string.Empty;
    public string Scopes { get; set; } = string.Empty;
    /// <summary>
    /// The FHIR server used by a standalone launch, which has no iss.
    /// </summary>
    public string FhirBaseUrl { get; set; } = string.Empty;
    public string FrontendLaunchUrl { get; set; } = string.Empty;
    public string FrontendAppUrl { get; set; } = string.Empty;
}
