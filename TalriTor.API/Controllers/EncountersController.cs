/*
 * Exposes encounter records over HTTP: an admin-only listing across all patients, plus read,
 * create, update and delete actions nested under a patient id. Each patient-scoped action first
 * awaits HasPatientAccess for the route's patientId and answers 403 when it returns false, before
 * EncounterService is reached. The service's results are then mapped to 200, 201, 204 or 404.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using static TalriTor.API.Services.PatientAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace TalriTor.API.Controllers;

[ApiController]
public partial class EncountersController : ControllerBase
{
    /// <summary>
    /// List all encounters across all patients (admin only).
    /// </summary>
    [HttpGet("/api/encounters")]
    public async Task<IActionResult> GetAll()
    {
        // Admin means an isAdmin claim whose value is exactly "1" or "true", or the admin role. A
        // missing claim gives null, which fails the pattern, so then only the role can grant
        // access.
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        return Ok(await EncounterService.GetAllEncountersAsync());
    }

    /// <summary>
    /// Get all encounters for a patient
    /// </summary>
    [HttpGet("api/patients/{patientId}/encounters")]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        return Ok(await EncounterService.GetEncountersAsync(patientId));
    }

    /// <summary>
    /// Get a specific encounter by ID
    /// </summary>
    [HttpGet("api/patients/{patientId}/encounters/{id}")]
    public async Task<IActionResult> Get(string patientId, string id)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var encounter = await EncounterService.GetEncounterByIdAsync(id);
        // The lookup is by id alone, so the owner is compared with the route. An encounter of
        // another patient gets the same 404 as a missing one.
        if (encounter == null || encounter.PatientId != patientId) return NotFound();
        return Ok(encounter);
    }

    /// <summary>
    /// Create a new encounter (synced to Medplum)
    /// </summary>
    [HttpPost("api/patients/{patientId}/encounters")]
    public async Task<IActionResult> Create(string patientId, [FromBody] EncounterRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var encounter = await EncounterService.CreateEncounterAsync(patientId, request);
        // Builds the Location header from the saved encounter's own PatientId and Id, pointing at
        // Get.
        return CreatedAtAction(nameof(Get), new { patientId = encounter.PatientId, id = encounter.Id }, encounter);
    }

    /// <summary>
    /// Update an existing encounter (synced to Medplum)
    /// </summary>
    [HttpPut("api/patients/{patientId}/encounters/{id}")]
    public async Task<IActionResult> Update(string patientId, string id, [FromBody] EncounterRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var encounter = await EncounterService.UpdateEncounterAsync(patientId, id, request);
        if (encounter == null) return NotFound();
        return Ok(encounter);
    }

    /// <summary>
    /// Delete an encounter from PostgreSQL and Medplum
    /// </summary>
    [HttpDelete("api/patients/{patientId}/encounters/{id}")]
    public async Task<IActionResult> Delete(string patientId, string id)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        // The service reports a missing encounter as false, which is turned into 404 here.
        var deleted = await EncounterService.DeleteEncounterAsync(patientId, id);
        if (!deleted) return NotFound();
        return NoContent();
    }
}
