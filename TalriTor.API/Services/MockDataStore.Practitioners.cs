using Microsoft.EntityFrameworkCore;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Practitioner records of the request's ApplicationDbContext.
    /// </summary>
    public static partial class MockDataStore
    {
        public static Task<List<Practitioner>> GetAllPractitionersAsync() =>
            RequestServices.Db.Practitioner.ToListAsync();

        public static Task<Practitioner?> GetPractitionerByIdAsync(string id) =>
            RequestServices.Db.Practitioner.FirstOrDefaultAsync(p => p.Id == id);

        public static async Task<Practitioner> CreatePractitionerAsync(Practitioner practitioner)
        {
            RequestServices.Db.Practitioner.Add(practitioner);
            await RequestServices.Db.SaveChangesAsync();
            return practitioner;
        }

        public static async Task UpdatePractitionerAsync(Practitioner practitioner)
        {
            // Update marks every property modified, so all columns are written from this object;
            // an id with no row makes SaveChanges throw DbUpdateConcurrencyException.
            RequestServices.Db.Practitioner.Update(practitioner);
            await RequestServices.Db.SaveChangesAsync();
        }

        public static async Task DeletePractitionerAsync(string id)
        {
            var practitioner = await GetPractitionerByIdAsync(id);
            // An unknown id does nothing and is not an error.
            if (practitioner == null) return;
            RequestServices.Db.Practitioner.Remove(practitioner);
            await RequestServices.Db.SaveChangesAsync();
        }
    }
}
