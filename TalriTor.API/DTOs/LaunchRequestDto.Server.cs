/*
 * Carries a launch request's server URL, access token and optional patient.
 */
namespace TalriTor.API.DTOs;

public partial class LaunchRequestDto
{
    public string ServerUrl { get; set; } = null!;
    public string AccessToken { get; set; } = null!;
    public string? Patient { get; set; }
}
