/*
 * Exposes sign-in endpoints that pass their work to static AuthService calls. These cover a
 * development token, the current launch context, the client sign-in settings, and exchanging an
 * authorization code for a token. The launch endpoint only returns an acknowledgment of what was
 * posted.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AuthController : ControllerBase
{
    [HttpGet("dev-token")]
    public IActionResult GetDevToken()
    {
        var token = AuthService.CreateDevToken();
        // ExpiresInSeconds is fixed at 3600 (one hour) here and is not read from the token.
        return Ok(new TokenResponseDto
        {
            AccessToken = token,
            ExpiresInSeconds = 3600
        });
    }

    [HttpGet("launch-context")]
    public async Task<IActionResult> GetLaunchContext()
    {
        var context = await AuthService.GetLaunchContextAsync();
        return Ok(context);
    }

    [HttpGet("config")]
    public IActionResult GetAuthConfig()
    {
        var config = AuthService.GetAuthConfig();
        return Ok(config);
    }

    [HttpPost("launch")]
    public IActionResult Launch([FromBody] LaunchRequestDto request)
    {
        // Only a yes/no flag for the access token goes back, so the token itself is not echoed.
        // Nothing from the request is stored.
        var response = new
        {
            status = "accepted",
            receivedAt = DateTime.UtcNow,
            fhirServerUrl = request.ServerUrl,
            hasAccessToken = !string.IsNullOrWhiteSpace(request.AccessToken),
            patient = request.Patient
        };

        return Ok(response);
    }

    [HttpPost("token")]
    public async Task<IActionResult> Token([FromBody] TokenRequestDto request)
    {
        var response = await AuthService.ExchangeAuthorizationCodeAsync(request.Code, request.RedirectUri);
        return Ok(response);
    }
}
