using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace TalriTor.API.Tests;

/// <summary>
/// Tokens for the [Authorize] endpoints: the app's own JWT, signed with the JWT_KEY, JWT_ISSUER
/// and JWT_AUDIENCE that TalriTorFactory writes to .env.
/// </summary>
public static class Auth
{
    public static string DevToken(string key = "test-signing-key-of-at-least-32-characters", Dictionary<string, object>? claims = null) =>
        new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = "TalriTor",
            Audience = "TalriTorClients",
            Claims = new Dictionary<string, object>(claims ?? []) { [ClaimTypes.Name] = "test-user", ["patient_id"] = "test-patient-123" },
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
        });

    /// <summary>Sends the token as "Bearer" on the client's requests (none for null).</summary>
    public static HttpClient WithToken(this HttpClient client, string? token)
    {
        client.DefaultRequestHeaders.Authorization = token is null ? null : new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
