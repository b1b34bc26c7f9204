/*
 * Answers two POST routes that carry no [Authorize] attribute. Launch builds a relative
 * authorization URL from the posted issuer and launch values plus a fresh GUID state. Token
 * ignores its body and returns new GUID-suffixed access and refresh strings that expire in 3600
 * seconds.
 */
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AuthController : ControllerBase
{
    [HttpPost("launch")]
    public IActionResult Launch([FromBody] LaunchRequestDto request)
    {
        // Iss and Launch are inserted exactly as posted, and the state differs on every call, so
        // repeated launches yield different URLs.
        return Ok(new { authorizationUrl = $"/smart/authorize?iss={request.Iss}&launch={request.Launch}&client_id=YOUR_CLIENT_ID&response_type=code&redirect_uri=http://localhost:4200/callback&scope=launch openid fhirUser patient/*.read user/*.read&state={Guid.NewGuid()}" });
    }

    [HttpPost("token")]
    public IActionResult Token([FromBody] TokenRequestDto request)
    {
        var accessToken = $"mock-access-token-{Guid.NewGuid()}";
        var refreshToken = $"mock-refresh-token-{Guid.NewGuid()}";

        return Ok(new TokenResponseDto
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken,
            ExpiresIn = 3600
        });
    }
}
