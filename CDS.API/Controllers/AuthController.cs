/*
 * Exchanges an OAuth authorization code for a token by posting a form to the configured token URL
 * and relaying the upstream reply. The client id, secret and redirect URI come from settings that
 * are read once when the controller is built. Only the code comes from the caller.
 */
using CDS.API.DTOs;
using CDS.API.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;

namespace CDS.API.Controllers
{
    [ApiController]
    [Route("api/auth")]
    public class AuthController : ControllerBase
    {
        private readonly IHttpClientFactory _factory;
        private readonly MedplumSettings _settings;

        public AuthController(IHttpClientFactory factory, IOptions<MedplumSettings> settings)
        {
            _factory = factory;
            _settings = settings.Value;
        }

        [HttpPost("token")]
        public async Task<IActionResult> Token([FromBody] TokenRequest request)
        {
            var client = _factory.CreateClient();

            // The form uses the authorization_code grant, so the redirect URI sent here has to
            // match the one used when the code was issued.
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", request.Code),
                new KeyValuePair<string, string>("client_id", _settings.ClientId),
                new KeyValuePair<string, string>("client_secret",  _settings.ClientSecret),
                new KeyValuePair<string, string>("redirect_uri", _settings.RedirectUri)
            });

            // The response status is not checked, so an upstream rejection still reaches the
            // caller.
            var response = await client.PostAsync(_settings.TokenUrl, content);
            var result = await response.Content.ReadAsStringAsync();

            // The body is passed through unchanged and the upstream status code is copied. The
            // content type is always set to JSON, whatever the upstream sent.
            return new ContentResult { Content = result, ContentType = "application/json", StatusCode = (int)response.StatusCode };
        }
    }
}
