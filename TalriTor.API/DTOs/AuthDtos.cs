namespace TalriTor.API.DTOs;

public class TokenRequestDto
{
    public string Code { get; set; } = null!;
    public string RedirectUri { get; set; } = null!;
}

public class TokenResponseDto
{
    public string AccessToken { get; set; } = null!;
    public int ExpiresInSeconds { get; set; }
}

/// <summary>
/// The launch context of the signed-in request's token; each value is absent when the token
/// carries none (or no token was sent).
/// </summary>
public class LaunchContextResponseDto
{
    public string? User { get; set; }
    public string? PatientId { get; set; }
    public string? Scope { get; set; }
}

/// <summary>
/// What a client needs to sign in at the sign-in server; the code it gets back is exchanged
/// through POST /api/Auth/token.
/// </summary>
public class AuthConfigResponseDto
{
    public string AuthProvider { get; set; } = null!;
    public string? Authority { get; set; }
    public string? ClientId { get; set; }
    public string? AuthorizationUrl { get; set; }
    public string? RedirectUri { get; set; }
}
