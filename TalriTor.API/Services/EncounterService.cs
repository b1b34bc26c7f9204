/*
 * Reads and writes Encounter rows through the request's database context alone, with no outside
 * service. Create and update both copy the four request fields through Apply. Update and delete
 * find a row only when both its id and its patient id match, and return null or false otherwise.
 */
using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Encounters in PostgreSQL.
    /// </summary>
    public static class EncounterService
    {
        /// <summary>
        /// Returns every encounter of every patient, untracked.
        /// </summary>
        public static async Task<List<Encounter>> GetAllEncountersAsync() =>
            await RequestServices.Db.Encounter.AsNoTracking().ToListAsync();

        public static async Task<List<Encounter>> GetEncountersAsync(string patientId) =>
            await RequestServices.Db.Encounter.AsNoTracking().Where(e => e.PatientId == patientId).ToListAsync();

        public static async Task<Encounter?> GetEncounterByIdAsync(string id) =>
            await RequestServices.Db.Encounter.AsNoTracking().FirstOrDefaultAsync(e => e.Id == id);

        public static async Task<Encounter> CreateEncounterAsync(string patientId, EncounterRequestDto request)
        {
            var db = RequestServices.Db;
            // The patient id comes from the patientId argument, not from the request, and it is
            // not checked against stored patients here.
            var encounter = new Encounter { PatientId = patientId };
            Apply(encounter, request);
            db.Encounter.Add(encounter);
            await db.SaveChangesAsync();
            return encounter;
        }

        public static async Task<Encounter?> UpdateEncounterAsync(string patientId, string id, EncounterRequestDto request)
        {
            var db = RequestServices.Db;
            // The entity is tracked, so SaveChangesAsync saves Apply's changes; another patient's
            // encounter gives null.
            var encounter = await db.Encounter.FirstOrDefaultAsync(e => e.Id == id && e.PatientId == patientId);
            if (encounter == null) return null;
            Apply(encounter, request);
            await db.SaveChangesAsync();
            return encounter;
        }

        public static async Task<bool> DeleteEncounterAsync(string patientId, string id)
        {
            var db = RequestServices.Db;
            var encounter = await db.Encounter.FirstOrDefaultAsync(e => e.Id == id && e.PatientId == patientId);
            if (encounter == null) return false;
            db.Encounter.Remove(encounter);
            await db.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// All four fields are overwritten, so null values in the request clear them.
        /// </summary>
        private static void Apply(Encounter encounter, EncounterRequestDto request)
        {
            encounter.EncounterType = request.EncounterType;
            encounter.EncounterDate = request.EncounterDate;
            encounter.Status = request.Status;
            encounter.Reason = request.Reason;
        }
    }
}
