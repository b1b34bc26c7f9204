/*
 * Serves observation records either across all patients or under one patient's route, and stores
 * them through AppDbContext. Every action requires an authenticated caller. A patient is matched
 * by comparing the route text with the string form of its Guid. GetAll and Create check that the
 * patient exists first, while single-record actions match the observation id and patient together,
 * so a record of a different patient returns 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/patients/{patientId}/[controller]")]
[Authorize]
public class ObservationsController : ControllerBase
{
    private readonly AppDbContext _db;

    public ObservationsController(AppDbContext db) => _db = db;

    /// <summary>
    /// Returns true when some patient's Guid, as a string, equals patientId. GetAll and Create use
    /// it to return 404 before they touch observations.
    /// </summary>
    private async Task<bool> PatientExistsAsync(string patientId)
    {
        return await _db.Patients.AnyAsync(p => p.Id.ToString() == patientId);
    }

    /// <summary>
    /// The absolute route does not use the patient prefix. Every observation row is loaded together
    /// with its patient, and the projection then runs in memory.
    /// </summary>
    [HttpGet("/api/observations")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var obs = await _db.Observations
            .Include(o => o.Patient)
            .ToListAsync();
        var data = obs.Select(o => new
        {
            o.Id,
            o.PatientId,
            o.Type,
            o.Value,
            o.Unit,
            o.ReferenceRange,
            o.Status,
            o.CreatedAt
        });
        return Ok(data);
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(string patientId)
    {
        if (!await PatientExistsAsync(patientId))
            return NotFound(new { message = $"Patient {patientId} not found." });

        // The filter and the projection are sent as one query, so only the listed columns are read
        // and the patient is not loaded.
        var observations = await _db.Observations
            .Where(o => o.PatientId.ToString() == patientId)
            .Select(o => new
            {
                o.Id,
                o.PatientId,
                o.Type,
                o.Value,
                o.Unit,
                o.ReferenceRange,
                o.Status,
                o.CreatedAt
            })
            .ToListAsync();

        return Ok(observations);
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(string patientId, int id)
    {
        // Both conditions must match. An existing observation id under the wrong patient returns
        // the same 404 as an unknown id.
        var observation = await _db.Observations
            .FirstOrDefaultAsync(o => o.Id == id && o.PatientId.ToString() == patientId);

        if (observation == null)
            return NotFound(new { message = $"Observation {id} not found for patient {patientId}." });

        return Ok(observation);
    }

    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] ObservationRequestDto request)
    {
        if (!await PatientExistsAsync(patientId))
            return NotFound(new { message = $"Patient {patientId} not found." });

        // The request's ObservationType fills Type. Guid.Parse receives a string that has already
        // matched an existing patient's Guid.
        var observation = new Observation
        {
            Type = request.ObservationType,
            Value = request.Value,
            Unit = request.Unit,
            ReferenceRange = request.ReferenceRange,
            Status = request.Status,
            PatientId = Guid.Parse(patientId)
        };

        _db.Observations.Add(observation);
        await _db.SaveChangesAsync();

        // Id holds the stored key once SaveChangesAsync has finished, so the Location header can
        // point at GetById.
        return CreatedAtAction(nameof(GetById), new { patientId, id = observation.Id }, observation);
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(string patientId, int id, [FromBody] ObservationRequestDto request)
    {
        var observation = await _db.Observations
            .FirstOrDefaultAsync(o => o.Id == id && o.PatientId.ToString() == patientId);

        if (observation == null)
            return NotFound(new { message = $"Observation {id} not found for patient {patientId}." });

        // The entity is tracked, so these five assignments are what SaveChangesAsync writes.
        // PatientId is not changed, so the observation stays with its patient.
        observation.Type = request.ObservationType;
        observation.Value = request.Value;
        observation.Unit = request.Unit;
        observation.ReferenceRange = request.ReferenceRange;
        observation.Status = request.Status;

        await _db.SaveChangesAsync();
        return Ok(observation);
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(string patientId, int id)
    {
        var observation = await _db.Observations
            .FirstOrDefaultAsync(o => o.Id == id && o.PatientId.ToString() == patientId);

        if (observation == null)
            return NotFound(new { message = $"Observation {id} not found for patient {patientId}." });

        // Removal runs only after the patient-scoped lookup succeeds. A repeated delete returns
        // 404.
        _db.Observations.Remove(observation);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
