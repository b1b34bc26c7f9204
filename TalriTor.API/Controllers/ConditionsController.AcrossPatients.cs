/*
 * Exposes a patient's medical conditions under api/patients/{patientId}/conditions with list, get,
 * create, replace and delete, plus one absolute route that lists conditions for all patients
 * through SearchFilter. Every per-patient action first calls PatientExistsAsync and returns 404
 * with a message when the patient is unknown. It then matches the condition by both id and
 * patientId. Writes copy the request field by field onto a MedicalCondition, stamp the caller's
 * NameIdentifier claim, save, and return the mapped DTO.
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
public partial class ConditionsController : ControllerBase
{
    /// <summary>
    /// This list sorts by UpdatedDate across all patients, while the per-patient list sorts by
    /// OnsetDate.
    /// </summary>
    [HttpGet("/api/conditions")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var conditions = await SearchFilter.ApplyFilter(_db.Conditions.AsNoTracking(), search).OrderByDescending(c => c.UpdatedDate).ToListAsync();
        return Ok(new { data = _mapper.MapConditions(conditions) });
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(string patientId)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        var conditions = await _db.Conditions.AsNoTracking()
            .Where(c => c.PatientId == patientId)
            .OrderByDescending(c => c.OnsetDate)
            .ToListAsync();

        return Ok(new { data = _mapper.MapConditions(conditions) });
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(string patientId, int id)
    {
        // This takes two round trips: the patient check, then the lookup. The two 404s carry
        // different messages, so a caller can tell a missing patient from a missing condition.
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        var condition = await _db.Conditions
            .AsNoTracking()
            .SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);

        return condition is null
            ? NotFound(new { message = $"Condition '{id}' was not found for patient '{patientId}'." })
            : Ok(_mapper.ToDto(condition));
    }

    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] ConditionRequestDto request)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // CreatedBy and ModifiedBy come from the NameIdentifier claim with no fallback, so both
        // are null when that claim is absent.
        var condition = new MedicalCondition
        {
            PatientId = patientId,
            Name = request.Name,
            Code = request.Code,
            CodeSystem = request.CodeSystem,
            ClinicalStatus = request.ClinicalStatus,
            VerificationStatus = request.VerificationStatus,
            Category = request.Category,
            Severity = request.Severity,
            OnsetDate = request.OnsetDate,
            AbatementDate = request.AbatementDate,
            RecordedDate = request.RecordedDate,
            Recorder = request.Recorder,
            Asserter = request.Asserter,
            Notes = request.Notes,
            CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier),
            ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier)
        };

        _db.Conditions.Add(condition);
        await _db.SaveChangesAsync();
        // condition.Id is read after SaveChangesAsync, once the saved row's key is filled in, so
        // the Location URL reaches GetById for the new record.
        return CreatedAtAction(nameof(GetById), new { patientId, id = condition.Id }, _mapper.ToDto(condition));
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(string patientId, int id, [FromBody] ConditionRequestDto request)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        // This query is tracked, so the assignments below are saved. Every field is replaced, and
        // a null in the request clears the stored value. A missing condition here returns 404 with
        // no message body, unlike GetById.
        var condition = await _db.Conditions.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (condition is null) return NotFound();

        condition.Name = request.Name;
        condition.Code = request.Code;
        condition.CodeSystem = request.CodeSystem;
        condition.ClinicalStatus = request.ClinicalStatus;
        condition.VerificationStatus = request.VerificationStatus;
        condition.Category = request.Category;
        condition.Severity = request.Severity;
        condition.OnsetDate = request.OnsetDate;
        condition.AbatementDate = request.AbatementDate;
        condition.RecordedDate = request.RecordedDate;
        condition.Recorder = request.Recorder;
        condition.Asserter = request.Asserter;
        condition.Notes = request.Notes;
        condition.ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier);

        await _db.SaveChangesAsync();
        return Ok(_mapper.ToDto(condition));
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(string patientId, int id)
    {
        if (!await PatientExistsAsync(patientId)) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        var condition = await _db.Conditions.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (condition is null) return NotFound();

        _db.Conditions.Remove(condition);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// AnyAsync lets the database answer with an existence test instead of loading the patient row.
    /// </summary>
    private async Task<bool> PatientExistsAsync(string patientId) => await _db.Patients.AnyAsync(p => p.Id == patientId);
}
