using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// The patients held in the database, for PatientsController; a patient already on the record
    /// server (MedplumId set) is updated and deleted there too, and its chart is read from there.
    /// </summary>
    public static class PatientService
    {
        public static IQueryable<Patient> GetAllQuery() => RequestServices.Db.Patients;

        public static Task<Patient?> GetByIdAsync(string id) =>
            RequestServices.Db.Patients.FirstOrDefaultAsync(p => p.Id == id);

        /// <summary>
        /// Admins reach every patient; other users only those their organization manages.
        /// </summary>
        public static async Task<Patient?> GetByIdAndVerifyAccessAsync(string id, bool isAdmin)
        {
            var patient = await GetByIdAsync(id);
            if (patient is null || isAdmin) return patient;
            var (orgId, _) = await ResourceService.GetAuthenticatedRoleAndOrgPublicAsync();
            return orgId is not null && patient.ManagingOrganizationId == orgId ? patient : null;
        }

        /// <summary>
        /// The id is a patient's id here (its MedplumId is read) or a record-server patient id.
        /// </summary>
        public static async Task<PatientChartDto?> GetChartAsync(string id)
        {
            var patient = await GetByIdAsync(id);
            return await RequestServices.Get<IMedplumFhirService>().GetPatientChartAsync(patient?.MedplumId ?? id);
        }

        public static async Task<Patient> CreateAsync(CreatePatientRequestDto request)
        {
            var patient = new Patient { Id = request.Id ?? Guid.NewGuid().ToString() };
            CopyRequest(request, patient);
            RequestServices.Db.Patients.Add(patient);
            await RequestServices.Db.SaveChangesAsync();
            return patient;
        }

        public static async Task<Patient?> UpdateAsync(string id, UpdatePatientRequestDto request)
        {
            var patient = await GetByIdAsync(id);
            if (patient is null) return null;
            CopyRequest(request, patient);
            await RequestServices.Db.SaveChangesAsync();
            await RequestServices.Get<IMedplumFhirService>().UpdatePatientInMedplumAsync(patient);
            return patient;
        }

        public static async Task<bool> DeleteAsync(string id)
        {
            var patient = await GetByIdAsync(id);
            if (patient is null) return false;
            RequestServices.Db.Patients.Remove(patient);
            await RequestServices.Db.SaveChangesAsync();
            if (!string.IsNullOrEmpty(patient.MedplumId))
                await RequestServices.Get<IMedplumFhirService>().DeletePatientInMedplumAsync(patient.MedplumId);
            return true;
        }

        public static Task<int> SaveChangesAsync() => RequestServices.Db.SaveChangesAsync();

        /// <summary>
        /// Copies each request field onto the patient's field of the same name; a null string keeps
        /// the patient's value (the required fields have no null).
        /// </summary>
        private static void CopyRequest(object request, Patient patient)
        {
            foreach (var property in request.GetType().GetProperties())
                if (property.Name != nameof(Patient.Id) && property.GetValue(request) is { } value)
                    typeof(Patient).GetProperty(property.Name)!.SetValue(patient, value);
        }
    }
}
