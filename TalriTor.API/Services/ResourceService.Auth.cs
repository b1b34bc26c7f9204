using System.Security.Claims;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Who is calling: the signed-in user's organization and role, and the bearer tokens a call to
    /// the record server can use.
    /// </summary>
    public static partial class ResourceService
    {
        /// <summary>
        /// The organization id (claim "org_id") and role (role claim) of the request's user; either is
        /// null when the token carries none.
        /// </summary>
        public static Task<(string? OrgId, string? Role)> GetAuthenticatedRoleAndOrgPublicAsync()
        {
            var user = RequestServices.Get<IHttpContextAccessor>().HttpContext!.User;
            return Task.FromResult((user.FindFirst("org_id")?.Value,
                user.FindFirst(ClaimTypes.Role)?.Value ?? user.FindFirst("role")?.Value));
        }

        /// <summary>
        /// The server's record-server token kept in .env (null once expired) and the bearer token
        /// the request came with (null without one).
        /// </summary>
        public static (string? ServerToken, string? UserToken) GetAuthHeaders(HttpRequest request)
        {
            var (serverToken, expiresAtUtc) = EnvTokenStore.TryLoadMedplumToken(Path.Combine(Directory.GetCurrentDirectory(), ".env"));
            var authorization = request.Headers.Authorization.ToString();
            return (expiresAtUtc > DateTime.UtcNow ? serverToken : null,
                authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization["Bearer ".Length..].Trim() : null);
        }
    }
}
