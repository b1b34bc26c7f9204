/*
 * Issues an HMAC-signed JWT for a clinician that also carries a PatientId claim, valid one hour,
 * using the key, issuer and audience from configuration.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    public class TokenService : ITokenService
    {
        private readonly IConfiguration _config;

        public TokenService(IConfiguration config)
        {
            _config = config;
        }

        public string GenerateAccessToken(string clinicianName, string patientId, out int expiresInSeconds)
        {
            // Matches the one-hour expiry below; changing one without the other gives clients a
            // wrong lifetime.
            expiresInSeconds = 3600;
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, clinicianName),
                new Claim("PatientId", patientId)
            };

            // HMAC-SHA256 signing needs a key of at least 32 bytes; validation must use the same
            // key, issuer and audience. A missing JWT_KEY throws here.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JWT_KEY"]!));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            // A missing JWT_ISSUER or JWT_AUDIENCE setting passes null, and the token is then
            // written without that claim.
            var token = new JwtSecurityToken(
                issuer: _config["JWT_ISSUER"],
                audience: _config["JWT_AUDIENCE"],
                claims: claims,
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: creds
            );

            // Serialized in compact form, header.payload.signature.
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
