using TalriTor.API.DTOs;
using TalriTor.API.Data;
using TalriTor.API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/patients/{patientId}/[controller]")]
[Authorize]
public class AllergiesController : ControllerBase
{
    private readonly ApplicationDbContext _db;

    public AllergiesController(ApplicationDbContext db)
    {
        _db = db;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(string patientId)
    {
        var exists = await _db.Patients.AnyAsync(p => p.Id == patientId);
        if (!exists) return NotFound(new { message = $"Patient '{patientId}' not found." });

        var allergies = await _db.Allergies.Where(a => a.PatientId == patientId).OrderByDescending(a => a.RecordedDate).ToListAsync();
        return Ok(allergies);
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(string patientId, int id)
    {
        var allergy = await _db.Allergies.FirstOrDefaultAsync(a => a.PatientId == patientId && a.Id == id);
        return allergy is null ? NotFound(new { message = $"Allergy '{id}' not found for patient '{patientId}'." }) : Ok(allergy);
    }

    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] AllergyRequestDto request)
    {
        var exists = await _db.Patients.AnyAsync(p => p.Id == patientId);
        if (!exists) return NotFound(new { message = $"Patient '{patientId}' not found." });

        var allergy = new AllergyIntolerance
        {
            PatientId = patientId,
            SubstanceCode = request.SubstanceCode,
            Criticality = request.Criticality,
            Status = request.Status ?? "active",
            Category = request.Category,
            Reaction = request.Reaction,
            RecordedDate = request.RecordedDate ?? DateTime.UtcNow
        };

        _db.Allergies.Add(allergy);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetById), new { patientId, id = allergy.Id }, allergy);
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(string patientId, int id, [FromBody] AllergyRequestDto request)
    {
        var allergy = await _db.Allergies.FirstOrDefaultAsync(a => a.PatientId == patientId && a.Id == id);
        if (allergy is null) return NotFound(new { message = $"Allergy '{id}' not found for patient '{patientId}'." });

        allergy.SubstanceCode = request.SubstanceCode;
        allergy.Criticality = request.Criticality;
        allergy.Status = request.Status ?? allergy.Status;
        allergy.Category = request.Category;
        allergy.Reaction = request.Reaction;
        if (request.RecordedDate.HasValue) allergy.RecordedDate = request.RecordedDate.Value;

        await _db.SaveChangesAsync();
        return Ok(allergy);
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(string patientId, int id)
    {
        var allergy = await _db.Allergies.FirstOrDefaultAsync(a => a.PatientId == patientId && a.Id == id);
        if (allergy is null) return NotFound(new { message = $"Allergy '{id}' not found for patient '{patientId}'." });

        _db.Allergies.Remove(allergy);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
