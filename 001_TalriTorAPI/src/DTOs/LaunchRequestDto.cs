namespace TalriTor.API.DTOs;

public class LaunchRequestDto
{
    public string ServerUrl { get; set; } = null!;
    public string AccessToken { get; set; } = null!;
    public string? Patient { get; set; }
}
