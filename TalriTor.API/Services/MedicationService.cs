using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Medication requests in PostgreSQL.
    /// </summary>
    public static class MedicationService
    {
        public static async Task<List<MedicationListDto>> GetAllMedicationsAsync() =>
            await RequestServices.Db.MedicationRequest
                .Include(m => m.Patient)
                .AsNoTracking()
                .Select(m => new MedicationListDto
                {
                    Id = m.Id,
                    PatientId = m.PatientId,
                    PatientName = m.Patient != null ? $"{m.Patient.GivenName} {m.Patient.FamilyName}" : string.Empty,
                    MedicationCode = m.MedicationCode,
                    MedicationDisplay = m.MedicationDisplay,
                    Status = m.Status,
                    Intent = m.Intent,
                    Priority = m.Priority
                })
                .ToListAsync();

        public static async Task<List<MedicationRequest>> GetMedicationsAsync(string patientId) =>
            await RequestServices.Db.MedicationRequest.AsNoTracking().Where(m => m.PatientId == patientId).ToListAsync();

        public static async Task<MedicationRequest?> GetMedicationByIdAsync(string id) =>
            await RequestServices.Db.MedicationRequest.AsNoTracking().FirstOrDefaultAsync(m => m.Id == id);

        public static async Task<MedicationRequest> CreateMedicationAsync(string patientId, MedicationRequestDto request)
        {
            var db = RequestServices.Db;
            var medication = new MedicationRequest { PatientId = patientId };
            Apply(medication, request);
            db.MedicationRequest.Add(medication);
            await db.SaveChangesAsync();
            return medication;
        }

        public static async Task<MedicationRequest?> UpdateMedicationAsync(string patientId, string id, MedicationRequestDto request)
        {
            var db = RequestServices.Db;
            var medication = await db.MedicationRequest.FirstOrDefaultAsync(m => m.Id == id && m.PatientId == patientId);
            if (medication == null) return null;
            Apply(medication, request);
            await db.SaveChangesAsync();
            return medication;
        }

        public static async Task<bool> DeleteMedicationAsync(string patientId, string id)
        {
            var db = RequestServices.Db;
            var medication = await db.MedicationRequest.FirstOrDefaultAsync(m => m.Id == id && m.PatientId == patientId);
            if (medication == null) return false;
            db.MedicationRequest.Remove(medication);
            await db.SaveChangesAsync();
            return true;
        }

        private static void Apply(MedicationRequest medication, MedicationRequestDto request)
        {
            medication.Status = request.Status;
            medication.Intent = request.Intent;
            medication.Priority = request.Priority;
            medication.MedicationCode = request.MedicationCode;
            medication.MedicationDisplay = request.MedicationDisplay;
        }
    }
}
