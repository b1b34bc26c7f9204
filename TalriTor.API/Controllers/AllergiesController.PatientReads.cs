/*
 * Serves read-only allergy records for one patient from the injected database context. The list
 * endpoint checks the patient first, so an unknown patient gets a 404 instead of an empty list.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Data;
using TalriTor.API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

public partial class AllergiesController : ControllerBase
{
    private readonly ApplicationDbContext _context;

    public AllergiesController(ApplicationDbContext db)
    {
        _context = db;
    }

    [Authorize]
    [HttpGet("api/patients/{patientId}/[controller]")]
    public async Task<IActionResult> GetAll(string patientId)
    {
        var exists = await _context.Patients.AnyAsync(p => p.Id == patientId);
        if (!exists) return NotFound(new { message = $"Patient '{patientId}' not found." });

        // Results are sorted newest first by CreatedDate. A known patient with no allergies gets
        // an empty array.
        var allergies = await _context.Allergies.Where(a => a.PatientId == patientId).OrderByDescending(a => a.CreatedDate).ToListAsync();
        return Ok(allergies);
    }

    [Authorize]
    [HttpGet("api/patients/{patientId}/[controller]/{id}")]
    public async Task<IActionResult> GetById(string patientId, string id)
    {
        // Both ids must match, so an allergy that belongs to a different patient reads as not
        // found.
        var allergy = await _context.Allergies.FirstOrDefaultAsync(a => a.PatientId == patientId && a.Id == id);
        return allergy is null ? NotFound(new { message = $"Allergy '{id}' not found for patient '{patientId}'." }) : Ok(allergy);
    }
}
