using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers
{
    [ApiController]
    public partial class CarePlansController : ControllerBase
    {
        [HttpGet("api/careplans")]
        public async Task<IActionResult> GetAll()
        {
            var carePlans = await _context.CarePlan
                .OrderByDescending(x => x.CreatedDate)
                .ToListAsync();

            return Ok(carePlans);
        }

        [HttpGet("api/careplans/{patientId}")]
        public async Task<IActionResult> GetByPatient(string patientId)
        {
            var carePlans = await _context.CarePlan
                .Where(cp => cp.PatientId == patientId)
                .OrderByDescending(x => x.CreatedDate)
                .ToListAsync();

            return Ok(carePlans);
        }

        // Bridge endpoint to create from CDS alert (Dashboard design)
        [HttpPost("api/careplans")]
        public async Task<IActionResult> CreateFromAlert([FromBody] CreateCarePlanRequestDto dto)
        {
            var body = JsonSerializer.SerializeToElement(dto.Body);
            var entity = new CarePlan
            {
                Id = Guid.NewGuid().ToString(),
                PatientId = dto.PatientId,
                Title = body.GetProperty("title").GetString(),
                Status = body.GetProperty("status").GetString(),
                Intent = body.GetProperty("intent").GetString(),
                Description = body.TryGetProperty("description", out var description) ? description.GetString() : null,
                CarePlanJson = body.GetRawText(),
                CreatedDate = DateTime.UtcNow,
                ActiveFrom = DateTime.UtcNow
            };

            _context.CarePlan.Add(entity);
            await _context.SaveChangesAsync();

            return CreatedAtAction(nameof(GetByPatient), new { patientId = entity.PatientId }, entity);
        }

        [HttpPost("api/patients/{patientId}/careplans")]
        public async Task<IActionResult> Create(string patientId, [FromBody] CreateCarePlanRequestDto dto)
        {
            var body = JsonSerializer.SerializeToElement(dto.Body);
            var entity = new CarePlan
            {
                Id = Guid.NewGuid().ToString(),
                PatientId = patientId,
                Title = body.GetProperty("title").GetString(),
                Status = body.GetProperty("status").GetString(),
                Intent = body.GetProperty("intent").GetString(),
                Description = body.TryGetProperty("description", out var description) ? description.GetString() : null,
                CarePlanJson = body.GetRawText(),
                CreatedDate = DateTime.UtcNow,
                ActiveFrom = DateTime.UtcNow
            };

            _context.CarePlan.Add(entity);
            await _context.SaveChangesAsync();

            return CreatedAtAction(nameof(GetByPatient), new { patientId = entity.PatientId }, entity);
        }

        [HttpPut("api/patients/{patientId}/careplans/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] CarePlanDto dto)
        {
            var entity = await _context.CarePlan.FirstOrDefaultAsync(cp => cp.Id == id);
            if (entity == null) return NotFound();

            entity.PatientId = dto.PatientId;
            entity.Title = dto.Title ?? entity.Title;
            entity.Status = dto.Status ?? entity.Status;
            entity.Intent = dto.Intent ?? entity.Intent;
            entity.Description = dto.Description ?? entity.Description;
            entity.ActiveFrom = dto.ActiveFrom;
            entity.ActiveTo = dto.ActiveTo;
            entity.CarePlanJson = dto.CarePlanJson;

            await _context.SaveChangesAsync();
            return Ok(entity);
        }

        [HttpDelete("api/patients/{patientId}/careplans/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            var entity = await _context.CarePlan.FirstOrDefaultAsync(cp => cp.Id == id);
            if (entity == null) return NotFound();

            _context.CarePlan.Remove(entity);
            await _context.SaveChangesAsync();
            return NoContent();
        }
    }
}
