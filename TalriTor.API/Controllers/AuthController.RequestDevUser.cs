/*
 * Groups authentication endpoints under api/Auth. A helper builds an in-memory test principal for
 * the current request. The SMART on FHIR endpoints answer with empty DTOs, an echo of the launch
 * request, or a not_implemented status.
 */
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace TalriTor.API.Controllers
{
    [Microsoft.AspNetCore.Mvc.ApiController]
    [Microsoft.AspNetCore.Mvc.Route("api/[controller]")]
    public class AuthController : ControllerBase
    {
        // --- Dev helper for quick API testing ---
        [HttpGet("dev-token")]
        public IActionResult GetDevToken()
        {
            var claims = new[]
            {
                new Claim(ClaimTypes.Name, "test-user"),
                new Claim("patient_id", "test-patient-123")
            };

            // Passing an authentication type makes the identity report IsAuthenticated as true.
            var identity = new ClaimsIdentity(claims, "Bearer");
            var principal = new ClaimsPrincipal(identity);

            // Replacing HttpContext.User affects only this request: no token or cookie is issued,
            // so later requests do not carry this identity. Because User reads HttpContext.User,
            // the response's user field is test-user.
            HttpContext.User = principal;

            return Ok(new
            {
                message = "Anonymous access enabled",
                user = User.Identity?.Name ?? "anonymous"
            });
        }

        // --- SMART on FHIR endpoints ---
        [HttpGet("launch-context")]
        public async Task<IActionResult> GetLaunchContext()
        {
            return Ok(new LaunchContextResponseDto());
        }

        [HttpGet("config")]
        public IActionResult GetAuthConfig()
        {
            return Ok(new AuthConfigResponseDto());
        }

        [HttpPost("launch")]
        public IActionResult Launch([FromBody] LaunchRequestDto request)
        {
            // The body is returned unchanged next to the accepted status.
            return Ok(new { status = "accepted", request });
        }

        [HttpPost("token")]
        public async Task<IActionResult> Token([FromBody] TokenRequestDto request)
        {
            return Ok(new { status = "not_implemented" });
        }
    }
}
