using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using static TalriTor.API.Services.PatientAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/patients/{patientId}/[controller]")]
[Authorize]
public partial class ConditionsController : ControllerBase
{
    /// <summary>
    /// List all conditions across all patients. Admin only.
    /// </summary>
    [HttpGet("/api/conditions")]
    public async Task<IActionResult> GetAll()
    {
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        return Ok(await ConditionService.GetAllConditionsAsync());
    }

    /// <summary>
    /// Get all conditions for a patient
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        return Ok(await ConditionService.GetConditionsAsync(patientId));
    }

    /// <summary>
    /// Get a specific condition by ID
    /// </summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> Get(string patientId, string id)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var condition = await ConditionService.GetConditionByIdAsync(id);
        if (condition == null || condition.PatientId != patientId) return NotFound();
        return Ok(condition);
    }

    /// <summary>
    /// Create a new condition (synced to Medplum)
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] ConditionRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var condition = await ConditionService.CreateConditionAsync(patientId, request);
        return CreatedAtAction(nameof(Get), new { patientId = condition.PatientId, id = condition.Id }, condition);
    }

    /// <summary>
    /// Update an existing condition (synced to Medplum)
    /// </summary>
    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string patientId, string id, [FromBody] ConditionRequestDto request)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var condition = await ConditionService.UpdateConditionAsync(patientId, id, request);
        if (condition == null) return NotFound();
        return Ok(condition);
    }

    /// <summary>
    /// Delete a condition from PostgreSQL and Medplum
    /// </summary>
    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string patientId, string id)
    {
        if (!await HasPatientAccess(patientId))
            return StatusCode(403);
        var deleted = await ConditionService.DeleteConditionAsync(patientId, id);
        if (!deleted) return NotFound();
        return NoContent();
    }

    /// <summary>
    /// Pull Medplum conditions into PostgreSQL. Admin only.
    /// </summary>
    [HttpPost("sync-from-medplum")]
    public async Task<IActionResult> SyncFromMedplum()
    {
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        var results = await ConditionService.SyncFromMedplumAsync();
        return Ok(results);
    }
}
