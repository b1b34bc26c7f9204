using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class CdsController : ControllerBase
{
    /// <summary>
    /// Total is the count of the filtered list, so it always equals the number of alerts returned.
    /// </summary>
    [HttpGet("/api/cdsalerts")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var alerts = await SearchFilter.ApplyFilter(_db.CdsAlerts.AsNoTracking(), search).OrderByDescending(a => a.UpdatedDate).ToListAsync();
        return Ok(new { data = _mapper.MapCdsAlerts(alerts), total = alerts.Count });
    }

    /// <summary>
    /// Rebuilds rule-based alerts from the patient's conditions and most recent encounter, then
    /// returns every alert the patient has.
    /// </summary>
    [HttpPost("{patientId}/evaluate")]
    public async Task<IActionResult> Evaluate(string patientId)
    {
        // One query computes all rule inputs. Vitals come only from the latest encounter by Date;
        // if that value is null or there are no encounters, the comparison is false, so no BMI or
        // BP alert is raised.
        var ctx = await _db.Patients.AsNoTracking().Where(p => p.Id == patientId)
            .Select(p => new
            {
                HasDiabetes = p.Conditions.Any(c => c.ClinicalStatus != "Inactive" && c.Name.ToLower().Contains("diabetes")),
                HasHypertension = p.Conditions.Any(c => c.ClinicalStatus != "Inactive" && (c.Code.Contains("I10") || c.Name.ToLower().Contains("hypertension"))),
                LowBmi = p.Encounters.OrderByDescending(e => e.Date).Select(e => (double?)e.Bmi).FirstOrDefault() < 18.5,
                HighBp = p.Encounters.OrderByDescending(e => e.Date).Select(e => (int?)e.BloodPressureSystolic).FirstOrDefault() > 140
            })
            .FirstOrDefaultAsync();

        // The projection is null only when no patient has this id.
        if (ctx is null) return NotFound();

        var existing = await _db.CdsAlerts.Where(c => c.PatientId == patientId).ToListAsync();
        var generated = new List<CdsAlert>();

        // Rules are independent; a patient with diabetes, BMI 17 and systolic 150 gets all three
        // alerts. The thresholds are strict: BMI exactly 18.5 or systolic exactly 140 raises
        // nothing.
        if (ctx.HasDiabetes) generated.Add(new CdsAlert { PatientId = patientId, Title = "HbA1c documentation", Recommendation = "Document recent HbA1c and adjust diabetes plan.", AlertType = "Disease Management", Severity = "Warning", Status = "Active", Evidence = "Condition context", CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier), ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier) });
        if (ctx.LowBmi) generated.Add(new CdsAlert { PatientId = patientId, Title = "Low BMI follow-up", Recommendation = "Discuss nutrition and weight monitoring.", AlertType = "Nutrition", Severity = "Info", Status = "Active", Evidence = "Latest encounter BMI < 18.5", CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier), ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier) });
        if (ctx.HighBp) generated.Add(new CdsAlert { PatientId = patientId, Title = "Confirm BP control", Recommendation = "Repeat BP and evaluate treatment adherence.", AlertType = "Hypertension", Severity = "Critical", Status = "Active", Evidence = "Systolic BP > 140", CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier), ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier) });

        // Dedup is by Title plus AlertType against any existing alert of any status, so a resolved
        // or edited-but-same-titled alert suppresses regeneration. Changing a rule's title
        // re-raises it.
        var toAdd = generated.Where(g => !existing.Any(e => e.Title == g.Title && e.AlertType == g.AlertType)).ToList();
        if (toAdd.Count > 0) _db.CdsAlerts.AddRange(toAdd);
        // Runs even when nothing was added; that is a no-op save.
        await _db.SaveChangesAsync();

        // Re-read after saving so newly added alerts carry their database ids and timestamps.
        var all = await _db.CdsAlerts.AsNoTracking().Where(c => c.PatientId == patientId).OrderByDescending(c => c.UpdatedDate).ToListAsync();
        return Ok(new { alerts = _mapper.MapCdsAlerts(all), total = all.Count });
    }

    [HttpPost("{patientId}/alerts")]
    public async Task<IActionResult> CreateAlert(string patientId, [FromBody] CdsAlertRequestDto request)
    {
        var exists = await _db.Patients.AnyAsync(p => p.Id == patientId);
        if (!exists) return NotFound(new { message = $"Patient '{patientId}' was not found." });

        var alert = new CdsAlert
        {
            PatientId = patientId,
            Title = request.Title,
            Recommendation = request.Recommendation,
            AlertType = request.AlertType,
            Severity = request.Severity,
            Status = request.Status,
            ResolutionNotes = request.ResolutionNotes,
            Evidence = request.Evidence,
            AcknowledgedDate = request.AcknowledgedDate,
            ResolvedDate = request.ResolvedDate,
            CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier),
            ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier)
        };

        _db.CdsAlerts.Add(alert);
        await _db.SaveChangesAsync();
        // Location points at the evaluate route, since alerts have no single-item GET.
        return CreatedAtAction(nameof(Evaluate), new { patientId }, _mapper.ToDto(alert));
    }

    [HttpPut("{patientId}/alerts/{id:int}")]
    public async Task<IActionResult> UpdateAlert(string patientId, int id, [FromBody] CdsAlertRequestDto request)
    {
        // Matching on both id and patientId keeps an alert from being changed through another
        // patient's URL; a mismatch is a plain 404.
        var alert = await _db.CdsAlerts.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (alert is null) return NotFound();

        // Full replacement: fields omitted from the request are overwritten with null or defaults.
        alert.Title = request.Title;
        alert.Recommendation = request.Recommendation;
        alert.AlertType = request.AlertType;
        alert.Severity = request.Severity;
        alert.Status = request.Status;
        alert.ResolutionNotes = request.ResolutionNotes;
        alert.Evidence = request.Evidence;
        alert.AcknowledgedDate = request.AcknowledgedDate;
        alert.ResolvedDate = request.ResolvedDate;
        alert.ModifiedBy = User.FindFirstValue(ClaimTypes.NameIdentifier);

        await _db.SaveChangesAsync();
        return Ok(_mapper.ToDto(alert));
    }

    [HttpDelete("{patientId}/alerts/{id:int}")]
    public async Task<IActionResult> DeleteAlert(string patientId, int id)
    {
        // Same id-and-patient match as update, so deletion is scoped to the patient in the route.
        var alert = await _db.CdsAlerts.SingleOrDefaultAsync(c => c.Id == id && c.PatientId == patientId);
        if (alert is null) return NotFound();
        _db.CdsAlerts.Remove(alert);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
