/*
 * Adds alert endpoints to CdsController: a list across all patients that only admins may read,
 * plus create, replace and delete for one patient's alert. Each write ties the alert to the
 * patientId in the route, so an id that belongs to another patient gets a 404. Changes are saved
 * before the DTO or status is returned.
 */
using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

public partial class CdsController : ControllerBase
{
    /// <summary>
    /// Each controller instance gets its own DtoMapper, which turns alert entities into response
    /// DTOs.
    /// </summary>
    private readonly DtoMapper _mapper = new();

    /// <summary>
    /// Admin only. Total is the count of the filtered list, so it always equals the number of alerts returned.
    /// </summary>
    [HttpGet("/api/cdsalerts")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        // A caller counts as admin with an isAdmin claim whose value is exactly "1" or "true"
        // ("True" fails), or with the admin role. Everyone else gets a bare 403 with no body.
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        var alerts = await SearchFilter.ApplyFilter(_db.CdsAlerts.AsNoTracking(), search).OrderByDescending(a => a.GeneratedDate).ToListAsync();
        return Ok(new { data = _mapper.MapCdsAlerts(alerts), total = alerts.Count });
    }

    [HttpPost("{patientId}/alerts")]
    public async Task<IActionResult> CreateAlert(string patientId, [FromBody] CdsAlertRequestDto request)
    {
        // An alert is never created for an unknown patient; the 404 body names the missing id.
        var exists = await _db.Patients.AnyAsync(p => p.Id == patientId);
        if (!exists) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        var alert = new CdsAlert
        {
            PatientId = patientId,
            Summary = request.Summary,
            Recommendation = request.Recommendation,
            RuleId = request.RuleId,
            Severity = request.Severity,
            Actioned = request.Actioned
        };

        _db.CdsAlerts.Add(alert);
        await _db.SaveChangesAsync();
        // The Location header targets Evaluate for this patient, not the new alert by its id.
        return CreatedAtAction(nameof(Evaluate), new { patientId }, _mapper.ToDto(alert));
    }

    [HttpPut("{patientId}/alerts/{id:int}")]
    public async Task<IActionResult> UpdateAlert(string patientId, int id, [FromBody] CdsAlertRequestDto request)
    {
        // This entity is tracked, so assigning its properties below is enough for SaveChangesAsync
        // to write them. All five fields are overwritten from the request, so the request replaces
        // the alert rather than merging into it.
        var alert = await _db.CdsAlerts.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (alert is null) return NotFound();

        alert.Summary = request.Summary;
        alert.Recommendation = request.Recommendation;
        alert.RuleId = request.RuleId;
        alert.Severity = request.Severity;
        alert.Actioned = request.Actioned;

        await _db.SaveChangesAsync();
        return Ok(_mapper.ToDto(alert));
    }

    [HttpDelete("{patientId}/alerts/{id:int}")]
    public async Task<IActionResult> DeleteAlert(string patientId, int id)
    {
        // Matching on both id and patientId blocks a delete made through the wrong patient's URL,
        // which yields 404 instead.
        var alert = await _db.CdsAlerts.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (alert is null) return NotFound();
        _db.CdsAlerts.Remove(alert);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
