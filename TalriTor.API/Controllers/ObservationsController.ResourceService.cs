/*
 * Exposes Observation endpoints. Reads, deletes and Medplum sync go straight to the generic
 * ResourceService for ObservationDto. Creates and updates sit under a patient route and build the
 * DTO from the request body. Update and delete first query the local Observation set for a row
 * matching both id and patientId, so an observation is only changed through the patient it belongs
 * to.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
public class ObservationsController : ControllerBase
{
    [HttpGet("api/observations")]
    public async Task<IActionResult> GetAll() => Ok(await ResourceService<ObservationDto>.GetAllAsync());

    [HttpGet("api/observations/{id}")]
    public async Task<IActionResult> Get(string id) { var r = await ResourceService<ObservationDto>.GetByIdAsync(id); return r is null ? NotFound() : Ok(r); }

    [HttpPost("api/patients/{patientId}/observations")]
    public async Task<IActionResult> Create(string patientId, [FromBody] ObservationRequestDto request)
    {
        // Status defaults to "final" when omitted, and the subject is always the route patient as
        // a "Patient/{patientId}" reference. EffectiveDateTime is converted to UTC and written in
        // round-trip "o" form, and stays null when absent.
        var dto = new ObservationDto(null,
            request.Status ?? "final",
            request.Code,
            new ReferenceDto($"Patient/{patientId}", null),
            null,
            request.Value,
            request.Unit,
            request.EffectiveDateTime?.ToUniversalTime().ToString("o"),
            null,
            null,
            null);
        var created = await ResourceService<ObservationDto>.CreateAsync(dto);
        // A null result from the service is reported as 502. The Location path uses the Id
        // assigned by the service, not anything from the request.
        return created is null ? StatusCode(502, new { error = "Medplum create failed" }) : Created($"api/observations/{created.Id}", created);
    }

    [HttpPut("api/patients/{patientId}/observations/{id}")]
    public async Task<IActionResult> Update(string patientId, string id, [FromBody] ObservationRequestDto request)
    {
        // Returns 404 when the id belongs to another patient, before anything is sent to the
        // service.
        if (!await RequestServices.Db.Observation.AnyAsync(o => o.Id == id && o.PatientId == patientId)) return NotFound();
        // Same DTO shape as Create but carrying the route id, so the request body cannot choose
        // which observation is updated.
        var dto = new ObservationDto(id,
            request.Status ?? "final",
            request.Code,
            new ReferenceDto($"Patient/{patientId}", null),
            null,
            request.Value,
            request.Unit,
            request.EffectiveDateTime?.ToUniversalTime().ToString("o"),
            null,
            null,
            null);
        var updated = await ResourceService<ObservationDto>.UpdateAsync(dto);
        return updated is null ? NotFound() : Ok(updated);
    }

    [HttpDelete("api/patients/{patientId}/observations/{id}")]
    public async Task<IActionResult> Delete(string patientId, string id)
    {
        if (!await RequestServices.Db.Observation.AnyAsync(o => o.Id == id && o.PatientId == patientId)) return NotFound();
        // The ownership check above runs first, so an observation under another patient is never
        // removed through this route.
        var removed = await ResourceService<ObservationDto>.RemoveAsync(id);
        return removed ? NoContent() : NotFound();
    }

    [HttpPost("api/observations/sync-from-medplum")]
    public async Task<IActionResult> SyncFromMedplum() => Ok(await ResourceService<ObservationDto>.SyncFromMedplumAsync());
}
