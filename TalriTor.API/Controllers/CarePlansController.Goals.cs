/*
 * Serves care plans: a list across all patients narrowed by SearchFilter.ApplyFilter, a list for
 * one patient, and creation of a plan for a patient that exists. Both reads are untracked, sort
 * newest CreatedDate first and wrap the mapped DTOs in a data property. Create trims the request
 * text, stores goals, interventions and outcomes as JSON text, stamps the caller and UTC times,
 * then saves.
 */
using System.Security.Claims;
using System.Text.Json;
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
public partial class CarePlansController : ControllerBase
{
    /// <summary>
    /// The leading slash makes this route absolute, so the controller's "api/[controller]" prefix
    /// does not apply to it.
    /// </summary>
    [HttpGet("/api/careplans")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var plans = await SearchFilter.ApplyFilter(_db.CarePlans.AsNoTracking(), search).OrderByDescending(c => c.CreatedDate).ToListAsync();
        return Ok(new { data = _mapper.MapCarePlans(plans) });
    }

    /// <summary>
    /// The patient is not checked here, so an unknown patientId returns 200 with an empty data
    /// array.
    /// </summary>
    [HttpGet("{patientId}")]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        var plans = await _db.CarePlans.AsNoTracking()
            .Where(c => c.PatientId == patientId)
            .OrderByDescending(c => c.CreatedDate)
            .ToListAsync();

        return Ok(new { data = _mapper.MapCarePlans(plans) });
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreateCarePlanRequestDto request)
    {
        var patientExists = await _db.Patients.AnyAsync(p => p.Id == request.PatientId);
        if (!patientExists)
            return NotFound(new { message = $"Patient '{request.PatientId}' was not found." });

        // Status and Priority fall back to their defaults only when null, so a value of "  " trims
        // to "" and is stored empty. A null Goals list leaves the column null, while an empty list
        // is stored as "[]". CreatedBy tries the NameIdentifier claim, then "sub", then the
        // literal "unknown".
        var plan = new CarePlan
        {
            PatientId = request.PatientId,
            Title = request.Title.Trim(),
            Description = request.Description?.Trim(),
            Category = request.Category.Trim(),
            Status = request.Status?.Trim() ?? "Active",
            Priority = request.Priority?.Trim() ?? "Medium",
            StartDate = request.StartDate,
            TargetDate = request.TargetDate,
            CareTeam = request.CareTeam?.Trim(),
            Notes = request.Notes?.Trim(),
            GoalsJson = request.Goals is null ? null : JsonSerializer.Serialize(request.Goals),
            InterventionsJson = request.Interventions is null ? null : JsonSerializer.Serialize(request.Interventions),
            OutcomesJson = request.Outcomes is null ? null : JsonSerializer.Serialize(request.Outcomes),
            CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier) ?? User.FindFirstValue("sub") ?? "unknown",
            CreatedDate = DateTime.UtcNow,
            UpdatedDate = DateTime.UtcNow
        };

        _db.CarePlans.Add(plan);
        await _db.SaveChangesAsync();
        // GetByPatient is keyed only by patientId, so the Location header points at the patient's
        // whole plan list rather than at this plan.
        return CreatedAtAction(nameof(GetByPatient), new { patientId = plan.PatientId }, _mapper.ToDto(plan));
    }
}
