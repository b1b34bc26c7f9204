/*
 * Issues an access-token string for a clinician and patient, returning its lifetime in seconds
 * through an out parameter.
 */
namespace TalriTor.API.Services.Interfaces
{
    public interface ITokenService
    {
        string GenerateAccessToken(string clinicianName, string patientId, out int expiresInSeconds);
    }
}
