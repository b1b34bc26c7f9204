using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Guard of the per-patient record routes: the patient in the route exists.
    /// </summary>
    public static class PatientAccess
    {
        public static async Task<bool> HasPatientAccess(string patientId) =>
            await RequestServices.Db.Patients.AnyAsync(p => p.Id == patientId);
    }
}
