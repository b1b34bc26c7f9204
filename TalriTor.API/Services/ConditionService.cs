/*
 * Reads and writes Condition rows through the request's database context and keeps Medplum in step
 * on each change. Create and update copy the request onto the entity with Apply, call Medplum
 * first, and save locally only after that call returns, so a Medplum call that throws leaves the
 * database unchanged. Delete calls Medplum only when the row has a Medplum id.
 * SyncFromMedplumAsync pulls all Medplum conditions and adds those whose Medplum id is not yet
 * stored.
 */
using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Conditions in PostgreSQL, each change also sent to Medplum.
    /// </summary>
    public static class ConditionService
    {
        /// <summary>
        /// This is an untracked list projection; each text field tries its first column, then its
        /// second, then empty, so ConditionCode null with Code "E11" lists "E11". A missing patient
        /// gives an empty name.
        /// </summary>
        public static async Task<List<ConditionListDto>> GetAllConditionsAsync() =>
            await RequestServices.Db.Condition
                .Include(c => c.Patient)
                .AsNoTracking()
                .Select(c => new ConditionListDto
                {
                    Id = c.Id,
                    PatientId = c.PatientId ?? string.Empty,
                    PatientName = c.Patient != null ? $"{c.Patient.GivenName} {c.Patient.FamilyName}" : string.Empty,
                    ConditionCode = c.ConditionCode ?? c.Code ?? string.Empty,
                    ConditionDisplay = c.ConditionDisplay ?? c.Display ?? string.Empty,
                    ClinicalStatusDisplay = c.ClinicalStatusDisplay ?? c.ClinicalStatus ?? string.Empty,
                    VerificationStatusDisplay = c.VerificationStatusDisplay ?? string.Empty,
                    SeverityDisplay = c.SeverityDisplay ?? string.Empty,
                    RecordedDate = c.RecordedDate
                })
                .ToListAsync();

        /// <summary>
        /// The rows are untracked, so changes made to them are never saved.
        /// </summary>
        public static async Task<List<Condition>> GetConditionsAsync(string patientId) =>
            await RequestServices.Db.Condition.AsNoTracking().Where(c => c.PatientId == patientId).ToListAsync();

        public static async Task<Condition?> GetConditionByIdAsync(string id) =>
            await RequestServices.Db.Condition.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id);

        public static async Task<Condition> CreateConditionAsync(string patientId, ConditionRequestDto request)
        {
            var db = RequestServices.Db;
            // This attaches the patient entity, or null when FindAsync finds none.
            var condition = new Condition { PatientId = patientId, Patient = await db.Patient.FindAsync(patientId) };
            Apply(condition, request);
            condition.MedplumId = await RequestServices.Get<IMedplumFhirService>().CreateConditionInMedplumAsync(condition);
            db.Condition.Add(condition);
            await db.SaveChangesAsync();
            return condition;
        }

        public static async Task<Condition?> UpdateConditionAsync(string patientId, string id, ConditionRequestDto request)
        {
            var db = RequestServices.Db;
            // Both the id and the patient must match, so another patient's condition gives null;
            // Include makes condition.Patient available to the Medplum update.
            var condition = await db.Condition.Include(c => c.Patient).FirstOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
            if (condition == null) return null;
            Apply(condition, request);
            // Medplum is updated before the local save, so a throw here leaves the tracked changes
            // unsaved.
            await RequestServices.Get<IMedplumFhirService>().UpdateConditionInMedplumAsync(condition);
            await db.SaveChangesAsync();
            return condition;
        }

        public static async Task<bool> DeleteConditionAsync(string patientId, string id)
        {
            var db = RequestServices.Db;
            var condition = await db.Condition.FirstOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
            if (condition == null) return false;
            // A row with no Medplum id is deleted only locally.
            if (condition.MedplumId != null)
                await RequestServices.Get<IMedplumFhirService>().DeleteConditionInMedplumAsync(condition.MedplumId);
            db.Condition.Remove(condition);
            await db.SaveChangesAsync();
            return true;
        }

        public static async Task<object> SyncFromMedplumAsync()
        {
            var db = RequestServices.Db;
            var conditions = await RequestServices.Get<IMedplumFhirService>().PullAllConditionsFromMedplumAsync();
            foreach (var condition in conditions)
            {
                // The match is by Medplum id against saved rows only, because AnyAsync queries the
                // database, not pending Adds; two pulled conditions sharing an id are both added.
                if (!await db.Condition.AnyAsync(x => x.MedplumId == condition.MedplumId))
                    db.Condition.Add(condition);
            }
            await db.SaveChangesAsync();
            // imported counts every pulled condition, skipped ones included; 5 pulled with 2
            // already stored reports 5 while adding 3.
            return new { imported = conditions.Count };
        }

        /// <summary>
        /// Every mapped field is overwritten, so a null in the request clears the stored value
        /// instead of keeping it.
        /// </summary>
        private static void Apply(Condition condition, ConditionRequestDto request)
        {
            condition.ClinicalStatusCode = request.ClinicalStatusCode;
            condition.ClinicalStatusDisplay = request.ClinicalStatusDisplay;
            condition.VerificationStatusCode = request.VerificationStatusCode;
            condition.VerificationStatusDisplay = request.VerificationStatusDisplay;
            condition.SeverityCode = request.SeverityCode;
            condition.SeverityDisplay = request.SeverityDisplay;
            condition.ConditionCode = request.ConditionCode;
            condition.ConditionDisplay = request.ConditionDisplay;
            // An empty id is stored as null rather than as empty text.
            condition.RecorderId = string.IsNullOrEmpty(request.RecorderId) ? null : request.RecorderId;
            condition.AsserterId = string.IsNullOrEmpty(request.AsserterId) ? null : request.AsserterId;
            condition.OnsetDateTime = request.OnsetDateTime;
            condition.AbatementDateTime = request.AbatementDateTime;
            condition.RecordedDate = request.RecordedDate;
            // Medplum is sent Code, Display, ClinicalStatus and OnsetDate
            condition.Code = request.ConditionCode;
            condition.Display = request.ConditionDisplay;
            condition.ClinicalStatus = request.ClinicalStatusCode;
            condition.OnsetDate = request.OnsetDateTime;
        }
    }
}
