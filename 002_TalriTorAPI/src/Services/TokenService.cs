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
        public string GenerateAccessToken(string clinicianName, string patientId, out int expiresInSeconds)
        {
            // Must stay equal to the one-hour expiry set on the token below; changing one without
            // the other misreports lifetime to the client.
            expiresInSeconds = 3600;
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, clinicianName),
                new Claim("PatientId", patientId)
            };

            // HMAC-SHA256 signing needs a key of at least 32 bytes; validation must use the same
            // key, issuer and audience.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("REPLACE_WITH_SIGNING_KEY_OF_AT_LEAST_32_BYTES"));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            var tokenDescriptor = new JwtSecurityToken(
                issuer: "TalriTor",
                audience: "TalriTorClient",
                claims: claims,
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: creds
            );

            return new JwtSecurityTokenHandler().WriteToken(tokenDescriptor);
        }
    }
}
