/*
 * Creates a care plan in response to a decision-support alert and lists a patient's care plans.
 * CreateAsync finds the alert that matches both the alert id and the patient id, saves a new
 * active CarePlan, can also save a ServiceRequest that carries the alert's recommendation, and
 * then marks the alert actioned. No transaction is opened here, and each step calls
 * SaveChangesAsync on its own, so a failure in a later step leaves the rows from earlier steps
 * saved. GetByPatientAsync returns a patient's plans, newest first.
 */
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Services
{
    public class CarePlanService : ICarePlanService
    {
        private readonly ApplicationDbContext _db;

        public CarePlanService(ApplicationDbContext db)
        {
            _db = db;
        }

        public async Task<CarePlanResultDto> CreateAsync(CreateCarePlanRequestDto request)
        {
            // Both ids must match, so an alert that belongs to a different patient is reported as
            // not found rather than actioned.
            var alert = await _db.CdsAlert.FirstOrDefaultAsync(x =>
                x.Id == request.AlertId && x.PatientId == request.PatientId);

            if (alert == null)
                throw new KeyNotFoundException("Referenced CDS alert was not found.");

            if (string.IsNullOrWhiteSpace(request.PatientId))
                throw new ArgumentException("PatientId is required.");

            var carePlan = new CarePlan
            {
                Status = "active",
                Intent = "plan",
                SubjectPatientId = request.PatientId,
                AuthorPatientId = request.PatientId,
                PeriodStart = DateTimeOffset.UtcNow,
                ActivityStatus = "scheduled",
                CreatedBy = "System",
                VersionId = Guid.NewGuid().ToString(),
                LastUpdated = DateTime.UtcNow
            };

            _db.CarePlan.Add(carePlan);
            await _db.SaveChangesAsync();

            string? serviceRequestId = null;

            // When requested, the order is dated one day ahead and copies the alert's
            // Recommendation as its instruction, under a fresh random CDS identifier.
            if (request.CreateServiceRequest)
            {
                var serviceRequest = new ServiceRequest
                {
                    IdentifierSystem = "CDS",
                    IdentifierValue = Guid.NewGuid().ToString(),
                    Status = "active",
                    Intent = "order",
                    PatientId = request.PatientId,
                    OccurrenceDateTime = DateTimeOffset.UtcNow.AddDays(1),
                    PatientInstruction = alert.Recommendation,
                    CreatedBy = "System",
                    VersionId = Guid.NewGuid().ToString(),
                    LastUpdated = DateTime.UtcNow
                };

                _db.ServiceRequest.Add(serviceRequest);
                await _db.SaveChangesAsync();
                serviceRequestId = serviceRequest.Id;
            }

            // Setting Actioned drops this alert from the open alerts that CdsRulesEngineService
            // checks, so a later evaluation can raise the same rule again for this patient.
            alert.Actioned = true;
            await _db.SaveChangesAsync();

            return new CarePlanResultDto
            {
                CarePlanId = carePlan.Id,
                ServiceRequestId = serviceRequestId,
                Status = "created"
            };
        }

        public async Task<List<CarePlan>> GetByPatientAsync(string patientId)
        {
            // A null or blank id gives an empty list instead of an exception.
            if (string.IsNullOrWhiteSpace(patientId))
                return new List<CarePlan>();

            return await _db.CarePlan
                .Where(x => x.SubjectPatientId == patientId)
                .OrderByDescending(x => x.CreatedDate)
                .ToListAsync();
        }
    }
}
