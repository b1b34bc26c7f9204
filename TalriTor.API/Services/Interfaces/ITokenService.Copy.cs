/*
 * Token generation also reports its lifetime, in seconds, through an out parameter.
 */
namespace TalriTor.API.Services.Interfaces;

public interface ITokenService
{
    string GenerateAccessToken(string clinicianName, string patientId, out int expiresInSeconds);
}
