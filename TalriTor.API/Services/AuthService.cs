using System.Security.Claims;
using System.Text.Json;
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// What AuthController hands on: the app's own token (ITokenService, JWT_* settings), the
    /// current token's launch context, the sign-in settings (AUTH_PROVIDER, KEYCLOAK_*) and the
    /// authorization-code exchange at the sign-in server's KEYCLOAK_TOKEN_URL.
    /// </summary>
    public static class AuthService
    {
        private static IConfiguration Config => RequestServices.Get<IConfiguration>();

        public static string CreateDevToken() =>
            RequestServices.Get<ITokenService>().GenerateAccessToken("test-user", "test-patient-123", out _);

        public static Task<LaunchContextResponseDto> GetLaunchContextAsync()
        {
            var user = RequestServices.Get<IHttpContextAccessor>().HttpContext!.User;
            return Task.FromResult(new LaunchContextResponseDto
            {
                User = user.Identity?.Name ?? user.FindFirstValue(ClaimTypes.NameIdentifier),
                // The app's own tokens carry patient_id, the sign-in server's tokens patient.
                PatientId = user.FindFirstValue("patient_id") ?? user.FindFirstValue("patient"),
                Scope = user.FindFirstValue("scope")
            });
        }

        public static AuthConfigResponseDto GetAuthConfig() => new()
        {
            AuthProvider = Config["AUTH_PROVIDER"] ?? "jwt",
            Authority = Config["KEYCLOAK_AUTHORITY"],
            ClientId = Config["KEYCLOAK_CLIENT_ID"],
            AuthorizationUrl = Config["KEYCLOAK_AUTH_URL"],
            RedirectUri = Config["KEYCLOAK_REDIRECT_URI"]
        };

        /// <summary>
        /// A code the sign-in server refuses throws, which the exception handler answers with 500.
        /// </summary>
        public static async Task<TokenResponseDto> ExchangeAuthorizationCodeAsync(string code, string redirectUri)
        {
            var response = await RequestServices.Get<IHttpClientFactory>().CreateClient().PostAsync(Config["KEYCLOAK_TOKEN_URL"],
                new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["code"] = code,
                    ["redirect_uri"] = redirectUri,
                    ["client_id"] = Config["KEYCLOAK_CLIENT_ID"] ?? string.Empty,
                    ["client_secret"] = Config["KEYCLOAK_CLIENT_SECRET"] ?? string.Empty
                }));
            response.EnsureSuccessStatusCode();

            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            return new TokenResponseDto
            {
                AccessToken = doc.RootElement.GetProperty("access_token").GetString()!,
                ExpiresInSeconds = doc.RootElement.TryGetProperty("expires_in", out var e) ? e.GetInt32() : 3600
            };
        }
    }
}
