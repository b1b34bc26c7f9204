/*
 * Creates, reads, updates and deletes Location rows in the request's database context, copying a
 * LocationDto onto a Location by matching member names. Reads are tracked, so update and delete
 * reuse the entity they loaded.
 */
using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Location records of the request's ApplicationDbContext; a LocationDto's values are copied
    /// onto the Location members of the same name.
    /// </summary>
    public static class LocationService
    {
        public static Task<List<Location>> GetAllLocationsAsync() =>
            RequestServices.Db.Location.ToListAsync();

        public static Task<Location?> GetLocationByIdAsync(string id) =>
            RequestServices.Db.Location.FirstOrDefaultAsync(l => l.Id == id);

        public static async Task<Location> CreateLocationAsync(LocationDto dto)
        {
            var location = new Location();
            // Add starts tracking the new entity and SetValues then fills it from the DTO;
            // Location members with no matching DTO name keep their own defaults.
            RequestServices.Db.Location.Add(location).CurrentValues.SetValues(dto);
            await RequestServices.Db.SaveChangesAsync();
            return location;
        }

        public static async Task<Location?> UpdateLocationAsync(string id, LocationDto dto)
        {
            var location = await GetLocationByIdAsync(id);
            if (location == null) return null;
            // Every same-named value is replaced, so a field the client omitted overwrites the
            // stored one with the DTO's default.
            RequestServices.Db.Entry(location).CurrentValues.SetValues(dto);
            await RequestServices.Db.SaveChangesAsync();
            return location;
        }

        public static async Task<bool> DeleteLocationAsync(string id)
        {
            var location = await GetLocationByIdAsync(id);
            if (location == null) return false;
            RequestServices.Db.Location.Remove(location);
            await RequestServices.Db.SaveChangesAsync();
            return true;
        }
    }
}
