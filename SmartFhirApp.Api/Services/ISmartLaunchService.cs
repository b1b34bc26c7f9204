using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

/// <summary>
/// Handles the SMART on FHIR authorization flow: building the authorize URL and
/// exchanging the code for an access token.
/// </summary>
public interface ISmartLaunchService
{
    Task<string> BuildAuthorizeRedirectAsync(string? iss, string? launch);
    Task<string> HandleCallbackAsync(string? code, string? state);
    /// <summary>
    /// Returns null for unknown ids; the controller checks ExpiresAt itself.
    /// </summary>
    SmartSession? GetSession(string sessionId);
}
