using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Imports the record server's resources into the request's ApplicationDbContext.
    /// </summary>
    public static class MedplumSyncService
    {
        public static async Task<object> PullPractitionersFromMedplumAsync()
        {
            // Every pulled practitioner is added as a new row; none is matched against rows
            // already stored.
            var practitioners = await RequestServices.Get<IMedplumFhirService>().PullAllPractitionersFromMedplumAsync();
            RequestServices.Db.Practitioner.AddRange(practitioners);
            await RequestServices.Db.SaveChangesAsync();
            return new { imported = practitioners.Count };
        }
    }
}
