using TalriTor.API.Data;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Gives the static helpers that the controllers call (MockDataStore, LocationService, ...)
    /// the current request's services, among them its ApplicationDbContext.
    /// </summary>
    public static class RequestServices
    {
        private static readonly HttpContextAccessor Accessor = new();

        public static T Get<T>() where T : notnull =>
            Accessor.HttpContext!.RequestServices.GetRequiredService<T>();

        public static ApplicationDbContext Db => Get<ApplicationDbContext>();
    }
}
