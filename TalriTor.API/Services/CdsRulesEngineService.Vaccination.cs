using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Enums;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Services
{
    public class CdsRulesEngineService : ICdsRulesEngineService
    {
        private readonly AppDbContext _db;

        public CdsRulesEngineService(AppDbContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Matches on PatientIdentifier, not the key; an unknown patient gets an empty
        /// recommendation list rather than an error.
        /// </summary>
        public async Task<CdsEvaluationResultDto> EvaluateAsync(string patientId)
        {
            // Load patient
            var patient = await _db.Patients.FirstOrDefaultAsync(p => p.PatientIdentifier == patientId);
            if (patient == null)
            {
                return new CdsEvaluationResultDto
                {
                    PatientId = patientId,
                    Recommendations = new List<CdsRecommendationDto>()
                };
            }

            // Only the 10 newest vaccinations and medications are checked, so older pending orders
            // raise no recommendation.
            var recommendations = new List<CdsRecommendationDto>();

            // Pull recent vaccinations and medications
            var vaccinations = await _db.VaccinationRequests
                .Where(v => v.PatientId == patientId)
                .OrderByDescending(v => v.OccurrenceDateTime ?? v.AuthoredOn)
                .Take(10)
                .ToListAsync();

            var meds = await _db.MedicationRequests
                .Include(m => m.Medication)
                .Where(m => m.PatientId == patientId)
                .OrderByDescending(m => m.AuthoredOn)
                .Take(10)
                .ToListAsync();

            // Simple example rules:
            // 1) If a vaccination is planned/ordered but not completed, recommend review
            foreach (var vx in vaccinations)
            {
                // Each planned or ordered vaccination gives its own recommendation, so duplicates
                // are possible.
                if (vx.FulfillmentStatus == VaccinationFulfillmentStatus.Planned || vx.FulfillmentStatus == VaccinationFulfillmentStatus.Ordered)
                {
                    recommendations.Add(new CdsRecommendationDto
                    {
                        Code = "VACCINATION_PENDING",
                        Text = $"Vaccination {vx.VaccineDisplay} is {vx.FulfillmentStatus}. Confirm administration and update status.",
                        Severity = CdsRecommendationSeverity.Info
                    });
                }
            }

            // 2) If a long-acting medication is on file, recommend interval reminder
            foreach (var mr in meds)
            {
                var name = mr.Medication?.MedName ?? string.Empty;
                // Case-insensitive substring match on the medication name, so any name containing
                // DMPA triggers a reminder; a missing Medication gives an empty name and is
                // skipped.
                if (!string.IsNullOrWhiteSpace(name) && name.Contains("DMPA", StringComparison.OrdinalIgnoreCase))
                {
                    recommendations.Add(new CdsRecommendationDto
                    {
                        Code = "LONG_ACTING_REMINDER",
                        Text = $"Long-acting medication {name} on file. Verify administration date and schedule next dose per protocol.",
                        Severity = CdsRecommendationSeverity.Info
                    });
                }
            }

            return new CdsEvaluationResultDto
            {
                PatientId = patientId,
                Recommendations = recommendations
            };
        }
    }
}
