namespace TalriTor.API.Services.Interfaces
{
    public interface IMedplumAuthService
    {
        /// <summary>
        /// Returns a bearer token for the record server, or null when none can be had.
        /// </summary>
        Task<string?> GetAccessTokenAsync();
    }
}
