/*
 * Manages patient records and builds a combined chart view. Every action requires an authenticated
 * caller. GetById, Update and Delete match the route id as text against the string form of the
 * Guid key. GetChart parses the id into a Guid first and then loads the patient together with its
 * medications, observations and risk assessments in a single request. The list and chart actions
 * return projected shapes, while GetById, Create and Update return the Patient entity itself.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PatientsController : ControllerBase
{
    private readonly AppDbContext _db;

    public PatientsController(AppDbContext db) => _db = db;

    [HttpGet]
    public async Task<IActionResult> GetPatients()
    {
        // The projection is turned into a SELECT, so only these columns are read. RiskLevel is the
        // constant Low on every row and is not read from stored assessments.
        var patients = await _db.Patients
            .Select(p => new
            {
                p.Id,
                FirstName = p.FirstName,
                LastName = p.LastName,
                p.Gender,
                p.DateOfBirth,
                p.MedicalRecordNumber,
                p.Status,
                p.LastVisit,
                RiskLevel = "Low",
                p.AttendingPhysician
            })
            .ToListAsync();
        return Ok(patients);
    }

    /// <summary>
    /// The id has no route constraint, so any text reaches this action. Text that matches no
    /// patient's Guid string returns 404.
    /// </summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> GetById(string id)
    {
        var patient = await _db.Patients.FirstOrDefaultAsync(p => p.Id.ToString() == id);
        if (patient == null)
            return NotFound(new { message = $"Patient {id} not found." });

        return Ok(patient);
    }

    [HttpGet("{id}/chart")]
    public async Task<IActionResult> GetChart(string id)
    {
        // An id that cannot be parsed as a Guid returns 404 with a "has no chart" message before
        // any query runs. A well-formed Guid with no matching patient gets the "not found" message
        // below.
        if (!Guid.TryParse(id, out var parsedId))
            return NotFound(new { message = $"Patient {id} has no chart." });

        // The three Include calls load the patient's collections with it, so the in-memory
        // projections below read data that is already loaded. Comparing Guid to Guid avoids the
        // string conversion used by the other actions.
        var patient = await _db.Patients
            .Include(p => p.Medications)
            .Include(p => p.Observations)
            .Include(p => p.RiskAssessments)
            .FirstOrDefaultAsync(p => p.Id == parsedId);

        if (patient == null)
            return NotFound(new { message = $"Patient {id} not found." });

        var result = new
        {
            patient.Id,
            FirstName = patient.FirstName,
            LastName = patient.LastName,
            patient.Gender,
            patient.DateOfBirth,
            patient.MedicalRecordNumber,
            patient.Status,
            patient.AttendingPhysician,
            Medications = patient.Medications.Select(m => new
            {
                m.Id,
                MedicationName = m.Name,
                m.Dosage,
                m.Frequency,
                m.StartDate,
                m.EndDate,
                m.Status
            }),
            Observations = patient.Observations.Select(o => new
            {
                o.Id,
                o.Type,
                o.Value,
                o.Unit,
                o.ReferenceRange,
                o.Status,
                o.CreatedAt
            }),
            riskAssessments = patient.RiskAssessments.Select(r => new
            {
                r.Id,
                r.DiabetesRisk,
                r.HeartFailureRisk,
                r.KidneyInjuryRisk,
                r.RiskLevel,
                r.CreatedAt
            })
        };

        return Ok(result);
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreatePatientRequestDto request)
    {
        // Id is not set here. After SaveChangesAsync it holds the stored key, which
        // CreatedAtAction uses to point the Location header at GetById.
        var patient = new Patient
        {
            FirstName = request.FirstName,
            LastName = request.LastName,
            Gender = request.Gender,
            DateOfBirth = request.DateOfBirth,
            MedicalRecordNumber = request.MedicalRecordNumber,
            Status = request.Status,
            LastVisit = request.LastVisit,
            AttendingPhysician = request.AttendingPhysician
        };

        _db.Patients.Add(patient);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetById), new { id = patient.Id }, patient);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, [FromBody] UpdatePatientRequestDto request)
    {
        var patient = await _db.Patients.FirstOrDefaultAsync(p => p.Id.ToString() == id);
        if (patient == null)
            return NotFound(new { message = $"Patient {id} not found." });

        // All eight fields are replaced from the body on the tracked entity. SaveChangesAsync then
        // writes whatever differs from the loaded values.
        patient.FirstName = request.FirstName;
        patient.LastName = request.LastName;
        patient.Gender = request.Gender;
        patient.DateOfBirth = request.DateOfBirth;
        patient.MedicalRecordNumber = request.MedicalRecordNumber;
        patient.Status = request.Status;
        patient.LastVisit = request.LastVisit;
        patient.AttendingPhysician = request.AttendingPhysician;

        await _db.SaveChangesAsync();
        return Ok(patient);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var patient = await _db.Patients.FirstOrDefaultAsync(p => p.Id.ToString() == id);
        if (patient == null)
            return NotFound(new { message = $"Patient {id} not found." });

        // The patient row is removed by key after a string-matched lookup. A repeated delete
        // returns 404.
        _db.Patients.Remove(patient);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
