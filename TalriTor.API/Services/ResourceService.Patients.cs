using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    public static partial class ResourceService<T>
    {
        /// <summary>
        /// Pulls the record server's patients into the database: one not held yet (by MedplumId) is
        /// imported, one held with other names, gender or birth date is updated, an unchanged one
        /// skipped; a record that fails to save is reported in Errors.
        /// </summary>
        public static async Task<MedplumSyncResult> SyncFromMedplumAsync()
        {
            if (typeof(T) != typeof(PatientDto))
                throw new NotSupportedException($"No record-server pull for {typeof(T).Name}.");

            var db = RequestServices.Db;
            var result = new MedplumSyncResult();
            foreach (var pulled in await RequestServices.Get<IMedplumFhirService>().PullAllPatientsFromMedplumAsync())
            {
                var patient = await db.Patients.FirstOrDefaultAsync(p => p.MedplumId == pulled.MedplumId);
                if (patient is not null && patient.FamilyName == pulled.FamilyName && patient.GivenName == pulled.GivenName
                    && patient.Gender == pulled.Gender && patient.BirthDate.Date == pulled.BirthDate.Date)
                {
                    result.SkippedCount++;
                    continue;
                }

                if (patient is null)
                    db.Patients.Add(patient = pulled);
                else
                {
                    patient.FamilyName = pulled.FamilyName;
                    patient.GivenName = pulled.GivenName;
                    patient.Gender = pulled.Gender;
                    patient.BirthDate = pulled.BirthDate;
                }
                patient.MedplumLastSyncedAt = DateTime.UtcNow;

                try
                {
                    await db.SaveChangesAsync();
                    if (patient == pulled) result.ImportedCount++; else result.UpdatedCount++;
                }
                catch (DbUpdateException ex)
                {
                    db.ChangeTracker.Clear();
                    result.Errors.Add($"Patient/{pulled.MedplumId}: {ex.InnerException?.Message ?? ex.Message}");
                }
            }
            return result;
        }
    }

    /// <summary>
    /// What a pull from the record server did.
    /// </summary>
    public class MedplumSyncResult
    {
        public int ImportedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int SkippedCount { get; set; }
        public List<string> Errors { get; } = new();
    }
}
