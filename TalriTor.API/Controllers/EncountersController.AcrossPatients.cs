/*
 * Provides per-patient encounter endpoints under api/patients/{patientId}/encounters (list, get,
 * create, replace, delete) and an absolute /api/encounters list that spans all patients.
 * Per-patient actions start with PatientExistsAsync and scope every lookup by both id and
 * patientId, so an encounter cannot be read or changed through another patient's URL. Writes copy
 * vitals such as Bmi, systolic pressure, heart rate and oxygen saturation straight from the
 * request, stamp the caller, save, and return the DTO from _mapper.
 */
using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/patients/{patientId}/[controller]")]
[Authorize]
public partial class EncountersController : ControllerBase
{
    [HttpGet("/api/encounters")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        // The search text goes through SearchFilter.ApplyFilter before ordering, and the newest
        // UpdatedDate comes first.
        var encounters = await SearchFilter.ApplyFilter(_db.Encounters.AsNoTracking(), search).OrderByDescending(e => e.UpdatedDate).ToListAsync();
        return Ok(new { data = _mapper.MapEncounters(encounters) });
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(string patientId)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // This list sorts by visit Date, newest first, and is untracked because it is only read.
        var encounters = await _db.Encounters.AsNoTracking()
            .Where(e => e.PatientId == patientId)
            .OrderByDescending(e => e.Date)
            .ToListAsync();

        return Ok(new { data = _mapper.MapEncounters(encounters) });
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(string patientId, int id)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // A wrong patientId for an existing encounter id gives the same 404 as an id that does not
        // exist.
        var encounter = await _db.Encounters.AsNoTracking().SingleOrDefaultAsync(e => e.Id == id && e.PatientId == patientId);
        return encounter is null
            ? NotFound(new { message = $"Encounter '{id}' was not found for patient '{patientId}'." })
            : Ok(_mapper.ToDto(encounter));
    }

    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] EncounterRequestDto request)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // Vitals are stored as sent, with no range checks in this method. On creation, ModifiedBy
        // is the same claim value as CreatedBy.
        var encounter = new Encounter
        {
            PatientId = patientId,
            Date = request.Date,
            EncounterType = request.EncounterType,
            Reason = request.Reason,
            Notes = request.Notes,
            Doctor = request.Doctor,
            Department = request.Department,
            Bmi = request.Bmi,
            BloodPressureSystolic = request.BloodPressureSystolic,
            HeartRate = request.HeartRate,
            OxygenSaturation = request.OxygenSaturation,
            CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier),
            ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier)
        };

        _db.Encounters.Add(encounter);
        await _db.SaveChangesAsync();
        // The key exists only after SaveChangesAsync, so the 201 response can name GetById with
        // the new id.
        return CreatedAtAction(nameof(GetById), new { patientId, id = encounter.Id }, _mapper.ToDto(encounter));
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(string patientId, int id, [FromBody] EncounterRequestDto request)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // Unlike GetById this query is tracked, which is what makes the property assignments below
        // persist when SaveChangesAsync runs.
        var encounter = await _db.Encounters.SingleOrDefaultAsync(e => e.Id == id && e.PatientId == patientId);
        if (encounter is null) return NotFound();

        // This is a full replacement: whatever the request carries, null included, overwrites the
        // stored value.
        encounter.Date = request.Date;
        encounter.EncounterType = request.EncounterType;
        encounter.Reason = request.Reason;
        encounter.Notes = request.Notes;
        encounter.Doctor = request.Doctor;
        encounter.Department = request.Department;
        encounter.Bmi = request.Bmi;
        encounter.BloodPressureSystolic = request.BloodPressureSystolic;
        encounter.HeartRate = request.HeartRate;
        encounter.OxygenSaturation = request.OxygenSaturation;
        encounter.ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier);

        await _db.SaveChangesAsync();
        return Ok(_mapper.ToDto(encounter));
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(string patientId, int id)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // The patient check comes first and the lookup is scoped to that patient; success returns
        // 204 with no body.
        var encounter = await _db.Encounters.SingleOrDefaultAsync(e => e.Id == id && e.PatientId == patientId);
        if (encounter is null) return NotFound();

        _db.Encounters.Remove(encounter);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// Each per-patient action pays one extra query for this check before its own lookup.
    /// </summary>
    private async Task<bool> PatientExistsAsync(string patientId) => await _db.Patients.AnyAsync(p => p.Id == patientId);
}
