using CDS.API.DTOs;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http.Headers;

namespace CDS.API.Controllers
{
    [ApiController]
    [Route("api/auth")]
    public class AuthController : ControllerBase
    {
        private readonly IHttpClientFactory _factory;

        public AuthController(IHttpClientFactory factory)
        {
            _factory = factory;
        }

        [HttpPost("token")]
        public async Task<IActionResult> Token([FromBody] TokenRequest request)
        {
            var client = _factory.CreateClient();

            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", request.Code),
                new KeyValuePair<string, string>("client_id", "YOUR_CLIENT_ID"),
                new KeyValuePair<string, string>("client_secret",  "YOUR_CLIENT_SECRET"),
                new KeyValuePair<string, string>("redirect_uri", "http://127.0.0.1:5500/Frontend/callback.html")
            });

            var response = await client.PostAsync("http://localhost:8103/oauth2/token", content);
            var result = await response.Content.ReadAsStringAsync();

            return Content(result, "application/json");
        }
    }
}
