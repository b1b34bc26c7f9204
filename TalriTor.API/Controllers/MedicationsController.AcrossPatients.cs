/*
 * Serves medication records over HTTP, either across all patients or nested under one patient's
 * route, and reads and writes them through the injected AppDbContext. Every action requires an
 * authenticated caller. Nested actions compare the route patientId as text with the string form of
 * the patient's Guid key, so an id in any other form finds nothing and returns 404. GetAll and
 * Create check that the patient exists first. GetById, Update and Delete put the patient match
 * into the same query as the medication id, so a medication that belongs to a different patient
 * also returns 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/patients/{patientId}/[controller]")]
[Authorize]
public class MedicationsController : ControllerBase
{
    private readonly AppDbContext _db;

    public MedicationsController(AppDbContext db) => _db = db;

    /// <summary>
    /// Returns true when some patient's Guid, written as a string, equals patientId. GetAll and
    /// Create call it before they read or add medications.
    /// </summary>
    private async Task<bool> PatientExistsAsync(string patientId)
    {
        return await _db.Patients.AnyAsync(p => p.Id.ToString() == patientId);
    }

    /// <summary>
    /// The leading slash makes this path absolute, so the patients prefix on the class does not
    /// apply. The query that SearchFilter returns runs in full, and the rows are then projected in
    /// memory, with Name renamed to MedicationName.
    /// </summary>
    [HttpGet("/api/medications")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var meds = await SearchFilter.ApplyFilter(_db.Medications.Include(m => m.Patient), search)
            .ToListAsync();
        var data = meds.Select(m => new
        {
            m.Id,
            m.PatientId,
            MedicationName = m.Name,
            m.Dosage,
            m.Frequency,
            m.StartDate,
            m.EndDate,
            m.Status
        });
        return Ok(data);
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(string patientId)
    {
        if (!await PatientExistsAsync(patientId))
            return NotFound(new { message = $"Patient {patientId} not found." });

        var medications = await _db.Medications
            .Where(m => m.PatientId.ToString() == patientId)
            .Select(m => new
            {
                m.Id,
                m.PatientId,
                MedicationName = m.Name,
                m.Dosage,
                m.Frequency,
                m.StartDate,
                m.EndDate,
                m.Status
            })
            .ToListAsync();

        return Ok(medications);
    }

    /// <summary>
    /// Returns the loaded entity as it is, so its name field is serialized as Name and not as the
    /// MedicationName that the list actions use.
    /// </summary>
    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(string patientId, int id)
    {
        var medication = await _db.Medications
            .FirstOrDefaultAsync(m => m.Id == id && m.PatientId.ToString() == patientId);

        if (medication == null)
            return NotFound(new { message = $"Medication {id} not found for patient {patientId}." });

        return Ok(medication);
    }

    [HttpPost]
    public async Task<IActionResult> Create(string patientId, [FromBody] MedicationRequestDto request)
    {
        if (!await PatientExistsAsync(patientId))
            return NotFound(new { message = $"Patient {patientId} not found." });

        // PatientExistsAsync has already matched patientId against the string form of a Guid, so
        // Guid.Parse below receives a valid Guid.
        var medication = new Medication
        {
            Name = request.MedicationName,
            Dosage = request.Dosage,
            Frequency = request.Frequency,
            StartDate = request.StartDate,
            EndDate = request.EndDate,
            Status = request.Status,
            PatientId = Guid.Parse(patientId)
        };

        _db.Medications.Add(medication);
        await _db.SaveChangesAsync();

        // Id is read after SaveChangesAsync so that it holds the stored key. The Location header
        // points at GetById and carries both route values.
        return CreatedAtAction(nameof(GetById), new { patientId, id = medication.Id }, medication);
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(string patientId, int id, [FromBody] MedicationRequestDto request)
    {
        var medication = await _db.Medications
            .FirstOrDefaultAsync(m => m.Id == id && m.PatientId.ToString() == patientId);

        if (medication == null)
            return NotFound(new { message = $"Medication {id} not found for patient {patientId}." });

        // The medication was loaded with change tracking, so these assignments are written by
        // SaveChangesAsync. Every field is replaced by what the body binds to. PatientId is left
        // unchanged, so the medication stays with its patient.
        medication.Name = request.MedicationName;
        medication.Dosage = request.Dosage;
        medication.Frequency = request.Frequency;
        medication.StartDate = request.StartDate;
        medication.EndDate = request.EndDate;
        medication.Status = request.Status;

        await _db.SaveChangesAsync();
        return Ok(medication);
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(string patientId, int id)
    {
        var medication = await _db.Medications
            .FirstOrDefaultAsync(m => m.Id == id && m.PatientId.ToString() == patientId);

        if (medication == null)
            return NotFound(new { message = $"Medication {id} not found for patient {patientId}." });

        // The record is removed only when it belongs to the patient in the route. A second call
        // for the same id finds nothing and returns 404.
        _db.Medications.Remove(medication);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
