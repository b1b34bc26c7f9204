/*
 * Exposes HTTP endpoints for service requests over the EF Core context: a flat list across all
 * patients, plus single-record read, create, update and delete nested under a patient route. Every
 * single-record action matches on both the request id and the patient id from the URL, so a
 * request filed under another patient answers 404. Create and update copy the body field by field
 * onto the entity, stamp audit columns with the fixed name "System" and the UTC time, then save.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.Models;
using System.Threading.Tasks;
using TalriTor.API.DTOs;

namespace TalriTor.API.Controllers;

/// <summary>
/// No class-level route is set, so each action carries its own full template. That is why the list
/// lives at api/servicerequests while the rest sit under api/patients/{patientId}.
/// </summary>
[ApiController]
public class ServiceRequestsController : ControllerBase
{
    private readonly ApplicationDbContext _context;
    public ServiceRequestsController(ApplicationDbContext context)
    {
        _context = context;
    }

    [HttpGet("api/servicerequests")]
    public async Task<IActionResult> GetAll()
    {
        // The patient's display name is built inside the query by joining given and family names
        // with one space, so "Ana" and "Ruiz" give "Ana Ruiz". A request with no linked patient
        // gets an empty string, and results come newest CreatedDate first.
        var list = await _context.ServiceRequest
            .Include(x => x.Patient)
            .OrderByDescending(x => x.CreatedDate)
            .Select(x => new ServiceRequestListDto
            {
                Id = x.Id,
                PatientId = x.PatientId,
                PatientName = x.Patient != null ? $"{x.Patient.GivenName} {x.Patient.FamilyName}" : string.Empty,
                Status = x.Status,
                Intent = x.Intent,
                QuantityValue = x.QuantityValue,
                QuantityUnit = x.QuantityUnit,
                OccurrenceDateTime = x.OccurrenceDateTime
            })
            .ToListAsync();
        return Ok(list);
    }

    [HttpGet("api/patients/{patientId}/servicerequests/{id}")]
    public async Task<IActionResult> Get(string patientId, string id)
    {
        var item = await _context.ServiceRequest.FirstOrDefaultAsync(x => x.Id == id && x.PatientId == patientId);
        if (item == null) return NotFound();
        return Ok(item);
    }

    [HttpPost("api/patients/{patientId}/servicerequests")]
    public async Task<IActionResult> Create(string patientId, [FromBody] ServiceRequestDto dto)
    {
        // The URL's patient id overrides any PatientId sent in the body, so the route alone
        // decides the owner.
        dto.PatientId = patientId;
        var serviceRequest = new ServiceRequest
        {
            IdentifierSystem = dto.IdentifierSystem,
            IdentifierValue = dto.IdentifierValue,
            Status = dto.Status,
            Intent = dto.Intent,
            QuantityComparator = dto.QuantityComparator,
            QuantityValue = dto.QuantityValue,
            QuantityUnit = dto.QuantityUnit,
            PatientId = dto.PatientId,
            OccurrenceDateTime = dto.OccurrenceDateTime,
            RequesterPractitionerId = dto.RequesterPractitionerId,
            PatientInstruction = dto.PatientInstruction,
            NoteText = dto.NoteText,
            NoteAuthorPractitionerId = dto.NoteAuthorPractitionerId,
            NoteTime = dto.NoteTime,
            CreatedBy = "System",
            CreatedDate = System.DateTime.UtcNow
        };
        _context.ServiceRequest.Add(serviceRequest);
        await _context.SaveChangesAsync();
        // Returns 200 with the saved entity rather than 201. The entity's Id is not taken from the
        // body.
        return Ok(serviceRequest);
    }

    [HttpPut("api/patients/{patientId}/servicerequests/{id}")]
    public async Task<IActionResult> Update(string patientId, string id, [FromBody] ServiceRequestDto dto)
    {
        dto.PatientId = patientId;
        var item = await _context.ServiceRequest.FirstOrDefaultAsync(x => x.Id == id && x.PatientId == patientId);
        if (item == null) return NotFound();

        // Every field is overwritten from the body, so a field left out of the request replaces
        // the stored value with the DTO's default instead of keeping it.
        item.IdentifierSystem = dto.IdentifierSystem;
        item.IdentifierValue = dto.IdentifierValue;
        item.Status = dto.Status;
        item.Intent = dto.Intent;
        item.QuantityComparator = dto.QuantityComparator;
        item.QuantityValue = dto.QuantityValue;
        item.QuantityUnit = dto.QuantityUnit;
        // The lookup already required this patient id, so this assignment leaves the owner
        // unchanged.
        item.PatientId = dto.PatientId;
        item.OccurrenceDateTime = dto.OccurrenceDateTime;
        item.RequesterPractitionerId = dto.RequesterPractitionerId;
        item.PatientInstruction = dto.PatientInstruction;
        item.NoteText = dto.NoteText;
        item.NoteAuthorPractitionerId = dto.NoteAuthorPractitionerId;
        item.NoteTime = dto.NoteTime;
        item.UpdatedBy = "System";
        item.UpdatedDate = System.DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return Ok(item);
    }

    [HttpDelete("api/patients/{patientId}/servicerequests/{id}")]
    public async Task<IActionResult> Delete(string patientId, string id)
    {
        var item = await _context.ServiceRequest.FirstOrDefaultAsync(x => x.Id == id && x.PatientId == patientId);
        if (item == null) return NotFound();
        _context.ServiceRequest.Remove(item);
        await _context.SaveChangesAsync();
        return NoContent();
    }
}
