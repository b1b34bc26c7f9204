/*
 * Serves patient endpoints to authenticated callers, scoping access by the role and organization
 * returned by ResourceService. Listing filters by managing organization unless the role is
 * "superuser". Single reads pass a superuser flag, while updates, deletes and pushes pass a flag
 * that is true for "superuser" or "admin". These checks go to
 * PatientService.GetByIdAndVerifyAccessAsync, whose null result is treated as not found. The push
 * action sends the local patient to Medplum as a FHIR Patient and stores the returned id.
 */
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PatientsController : ControllerBase
{
    private async Task<(string? OrgId, string? Role)> UserOrgAndRole()
    {
        return await ResourceService.GetAuthenticatedRoleAndOrgPublicAsync();
    }

    [HttpGet]
    public async Task<IActionResult> GetPatients()
    {
        var (orgId, role) = await UserOrgAndRole();
        var query = PatientService.GetAllQuery();

        // Any role other than "superuser" must have an organization. A caller with no organization
        // gets 403 instead of an empty list.
        if (role != "superuser")
        {
            if (orgId is null) return Forbid();
            query = query.Where(p => p.ManagingOrganizationId == orgId);
        }

        var patients = await query.ToListAsync();
        return Ok(patients);
    }

    [HttpGet("{id}")]
    public async Task<IActionResult> GetById(string id)
    {
        var (_, role) = await UserOrgAndRole();
        var patient = await PatientService.GetByIdAndVerifyAccessAsync(id, role == "superuser");
        if (patient is null) return NotFound();
        return Ok(patient);
    }

    [HttpGet("{id}/chart")]
    public async Task<IActionResult> GetChart(string id)
    {
        var chart = await PatientService.GetChartAsync(id);
        return chart is null ? NotFound() : Ok(chart);
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreatePatientRequestDto request)
    {
        var patient = await PatientService.CreateAsync(request);
        return Created($"api/patients/{patient.Id}", patient);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, [FromBody] UpdatePatientRequestDto request)
    {
        var (_, role) = await UserOrgAndRole();
        // A null from the access check is reported as 404, so a patient outside the caller's reach
        // looks the same as a missing one.
        if (await PatientService.GetByIdAndVerifyAccessAsync(id, role is "superuser" or "admin") is null) return NotFound();
        var patient = await PatientService.UpdateAsync(id, request);
        return patient is null ? NotFound() : Ok(patient);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var (_, role) = await UserOrgAndRole();
        if (await PatientService.GetByIdAndVerifyAccessAsync(id, role is "superuser" or "admin") is null) return NotFound();
        return await PatientService.DeleteAsync(id) ? NoContent() : NotFound();
    }

    [HttpPost("sync/pull-from-medplum")]
    public async Task<IActionResult> PullFromMedplum()
    {
        var result = await ResourceService<PatientDto>.SyncFromMedplumAsync();
        // Flattens the sync result into counts of imported, updated and skipped records plus the
        // error list.
        return Ok(new { imported = result.ImportedCount, updated = result.UpdatedCount, skipped = result.SkippedCount, errors = result.Errors });
    }

    [HttpPost("{id}/push-to-medplum")]
    public async Task<IActionResult> PushToMedplum(string id)
    {
        var (_, role) = await UserOrgAndRole();
        var isAdmin = role is "superuser" or "admin";
        // The user's own token is preferred when present, and the server token is only the
        // fallback for the Medplum post.
        var (serverToken, userToken) = ResourceService.GetAuthHeaders(Request);

        var patient = await PatientService.GetByIdAndVerifyAccessAsync(id, isAdmin);
        if (patient is null) return NotFound();

        var fhirResource = patient.ToFhirPatient();
        // If no FHIR resource can be built or Medplum returns no id, nothing is saved and the
        // patient is returned unchanged with 200.
        if (fhirResource is not null)
        {
            var medplumId = await MedplumFhirClient.PostResourceAsync("Patient", fhirResource, userToken ?? serverToken);
            if (medplumId != null)
            {
                patient.MedplumId = medplumId;
                // MedplumId and UpdatedDate are set on the loaded patient and then persisted
                // through PatientService.SaveChangesAsync.
                patient.UpdatedDate = DateTime.UtcNow;
                await PatientService.SaveChangesAsync();
            }
        }

        return Ok(patient);
    }
}
