/*
 * Serves medication records: an admin-only list of all of them, plus patient-nested actions to
 * read, create, update and delete. The class-level Authorize applies the default authorization
 * policy to every action. On top of that, each nested action awaits HasPatientAccess for the route
 * patientId and stops with 403 when it is false. MedicationService does the storage work, and its
 * null or false results become 404.
 */
using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using static TalriTor.API.Services.PatientAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Authorize]
public partial class MedicationsController : ControllerBase
{
    /// <summary>
    /// List all medications across all patients. Admin only.
    /// </summary>
    [HttpGet("/api/medications")]
    public async Task<IActionResult> GetAll()
    {
        // The whole list requires an isAdmin claim equal to "1" or "true", or membership in the
        // admin role; any other caller gets 403.
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        return Ok(await MedicationService.GetAllMedicationsAsync());
    }

    /// <summary>
    /// Get all medications for a patient
    /// </summary>
    [HttpGet("api/patients/{patientId}/medications")]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        return Ok(await MedicationService.GetMedicationsAsync(patientId));
    }

    /// <summary>
    /// Get a specific medication by ID
    /// </summary>
    [HttpGet("api/patients/{patientId}/medications/{id}")]
    public async Task<IActionResult> Get(string patientId, string id)
    {
        // Access is checked against the route patientId before any lookup, so a caller without
        // access gets 403 whether or not the medication exists.
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var med = await MedicationService.GetMedicationByIdAsync(id);
        // GetMedicationByIdAsync takes only the id, so a medication whose PatientId differs from
        // the route is reported as not found.
        if (med == null || med.PatientId != patientId) return NotFound();
        return Ok(med);
    }

    /// <summary>
    /// Create a new medication (synced to Medplum)
    /// </summary>
    [HttpPost("api/patients/{patientId}/medications")]
    public async Task<IActionResult> Create(string patientId, [FromBody] MedicationRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var med = await MedicationService.CreateMedicationAsync(patientId, request);
        // The route values come from the returned medication rather than the request, so the
        // Location header matches what was stored.
        return CreatedAtAction(nameof(Get), new { patientId = med.PatientId, id = med.Id }, med);
    }

    /// <summary>
    /// Update an existing medication (synced to Medplum)
    /// </summary>
    [HttpPut("api/patients/{patientId}/medications/{id}")]
    public async Task<IActionResult> Update(string patientId, string id, [FromBody] MedicationRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var med = await MedicationService.UpdateMedicationAsync(patientId, id, request);
        if (med == null) return NotFound();
        return Ok(med);
    }

    /// <summary>
    /// Delete a medication from PostgreSQL and Medplum
    /// </summary>
    [HttpDelete("api/patients/{patientId}/medications/{id}")]
    public async Task<IActionResult> Delete(string patientId, string id)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var deleted = await MedicationService.DeleteMedicationAsync(patientId, id);
        if (!deleted) return NotFound();
        return NoContent();
    }
}
