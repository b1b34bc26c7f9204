/*
 * Issues signed JWT access tokens for a clinician acting on one patient. The key, issuer and
 * audience are read from configuration on every call. The token carries the clinician name, the
 * patient id, a fixed read/write scope over patient resources and a random token id. It expires
 * one hour after issue, and that lifetime is also returned through the out parameter.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using TalriTor.API.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace TalriTor.API.Services;

public class TokenService : ITokenService
{
    private readonly IConfiguration _config;

    public TokenService(IConfiguration config)
    {
        _config = config;
    }

    public string GenerateAccessToken(string clinicianName, string patientId, out int expiresInSeconds)
    {
        // A missing JWT_KEY throws here; HMAC-SHA256 signing in this library needs a key of at
        // least 256 bits, so at least 32 UTF-8 bytes.
        SymmetricSecurityKey key = new(Encoding.UTF8.GetBytes(_config["JWT_KEY"]!));
        SigningCredentials credentials = new(key, SecurityAlgorithms.HmacSha256);
        // One hour. The same value sets the expiry below, so the returned lifetime always matches
        // the token.
        expiresInSeconds = 3600;

        // The jti claim is a new GUID on each call, so two tokens for the same clinician and
        // patient still differ.
        Claim[] claims =
        [
            new Claim(ClaimTypes.Name, clinicianName),
            new Claim("patient_id", patientId),
            new Claim("scope", "patient/*.read patient/*.write"),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
        ];

        JwtSecurityToken token = new(
            issuer: _config["JWT_ISSUER"],
            audience: _config["JWT_AUDIENCE"],
            claims: claims,
            expires: DateTime.UtcNow.AddSeconds(expiresInSeconds),
            signingCredentials: credentials);

        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
