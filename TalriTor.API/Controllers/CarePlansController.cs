/*
 * Serves care plans over HTTP. Plans can be listed all at once or per patient, created either
 * through ICarePlanService or directly on the context, and updated or deleted within their subject
 * patient. Reads return CarePlan entities as stored, newest CreatedDate first. Update and delete
 * find the row by plan id and SubjectPatientId together and answer 404 when none matches.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Controllers
{
    [ApiController]
    public partial class CarePlansController : ControllerBase
    {
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Used only by CreateFromAlert; the other actions work on _context directly.
        /// </summary>
        private readonly ICarePlanService _carePlanService;

        public CarePlansController(ApplicationDbContext context, ICarePlanService carePlanService)
        {
            _context = context;
            _carePlanService = carePlanService;
        }

        [HttpGet("api/careplans")]
        public async Task<IActionResult> GetAll()
        {
            var carePlans = await _context.CarePlan
                .OrderByDescending(x => x.CreatedDate)
                .ToListAsync();

            return Ok(carePlans);
        }

        /// <summary>
        /// The route segment is a subject patient id, not a plan id. An unknown patient yields an
        /// empty list, not 404.
        /// </summary>
        [HttpGet("api/careplans/{patientId}")]
        public async Task<IActionResult> GetByPatient(string patientId)
        {
            var carePlans = await _context.CarePlan
                .Where(cp => cp.SubjectPatientId == patientId)
                .OrderByDescending(x => x.CreatedDate)
                .ToListAsync();

            return Ok(carePlans);
        }

        // Bridge endpoint to create from CDS alert (Dashboard design)
        [HttpPost("api/careplans")]
        public async Task<IActionResult> CreateFromAlert([FromBody] CreateCarePlanRequestDto dto)
        {
            // Only a KeyNotFoundException from the service becomes 404 with its message; any other
            // exception propagates. The Location header points at GetByPatient for dto.PatientId.
            try
            {
                var result = await _carePlanService.CreateAsync(dto);
                return CreatedAtAction(nameof(GetByPatient), new { patientId = dto.PatientId }, result);
            }
            catch (KeyNotFoundException ex)
            {
                return NotFound(new { message = ex.Message });
            }
        }

        [HttpPost("api/patients/{patientId}/careplans")]
        public async Task<IActionResult> Create(string patientId, [FromBody] CreateCarePlanRequestDto dto)
        {
            // The subject comes from the route, not from the body. CreatedDate is stamped in UTC
            // here, so this plan lists first in both list endpoints until a newer one is made.
            var entity = new CarePlan
            {
                SubjectPatientId = patientId,
                AuthorPatientId = dto.AuthorPatientId,
                Status = dto.Status,
                Intent = dto.Intent,
                PeriodStart = dto.PeriodStart,
                PeriodEnd = dto.PeriodEnd,
                ActivityStatus = dto.ActivityStatus,
                ActivityScheduledStart = dto.ActivityScheduledStart,
                ActivityScheduledEnd = dto.ActivityScheduledEnd,
                ActivityPerformerPractitionerId = dto.ActivityPerformerPractitionerId,
                CreatedDate = DateTime.UtcNow
            };

            _context.CarePlan.Add(entity);
            await _context.SaveChangesAsync();

            return CreatedAtAction(nameof(GetByPatient), new { patientId = entity.SubjectPatientId }, entity);
        }

        [HttpPut("api/patients/{patientId}/careplans/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] CarePlanDto dto)
        {
            var entity = await _context.CarePlan.FirstOrDefaultAsync(cp => cp.Id == id && cp.SubjectPatientId == patientId);
            if (entity == null) return NotFound();

            // Status and Intent keep their stored values when the body leaves them null. The
            // period, activity and performer fields below are replaced outright, so a null in the
            // body clears them.
            entity.Status = dto.Status ?? entity.Status;
            entity.Intent = dto.Intent ?? entity.Intent;
            entity.PeriodStart = dto.PeriodStart;
            entity.PeriodEnd = dto.PeriodEnd;
            entity.ActivityStatus = dto.ActivityStatus;
            entity.ActivityScheduledStart = dto.ActivityScheduledStart;
            entity.ActivityScheduledEnd = dto.ActivityScheduledEnd;
            entity.ActivityPerformerPractitionerId = dto.ActivityPerformerPractitionerId;

            await _context.SaveChangesAsync();
            return Ok(entity);
        }

        [HttpDelete("api/patients/{patientId}/careplans/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            // A plan can only be removed through its owning patient's route. On success the reply
            // is 204 with no body.
            var entity = await _context.CarePlan.FirstOrDefaultAsync(cp => cp.Id == id && cp.SubjectPatientId == patientId);
            if (entity == null) return NotFound();

            _context.CarePlan.Remove(entity);
            await _context.SaveChangesAsync();
            return NoContent();
        }
    }
}
