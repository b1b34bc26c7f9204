/*
 * Thin CRUD endpoints for practitioner roles that delegate to the generic ResourceService for
 * PractitionerRoleDto and map null or false results to status codes. Unlike the organizations
 * controller, it has no Medplum sync action.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class PractitionerRolesController : ControllerBase
{
    [HttpGet]
    public async Task<IActionResult> GetAll() =>
        Ok(await ResourceService<PractitionerRoleDto>.GetAllAsync());

    [HttpGet("{id}")]
    public async Task<IActionResult> Get(string id)
    {
        var pr = await ResourceService<PractitionerRoleDto>.GetByIdAsync(id);
        return pr is null ? NotFound() : Ok(pr);
    }

    [HttpPost]
    public async Task<IActionResult> Create(PractitionerRoleDto dto)
    {
        var created = await ResourceService<PractitionerRoleDto>.CreateAsync(dto);
        // A null result means the create failed and becomes 502. Success returns 200 with the DTO
        // rather than 201.
        return created is null ? StatusCode(502, new { error = "Medplum create failed" }) : Ok(created);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, PractitionerRoleDto dto)
    {
        // The route id overwrites any Id in the body before the update. A null result from the
        // service becomes 404.
        var updated = await ResourceService<PractitionerRoleDto>.UpdateAsync(dto with { Id = id });
        return updated is null ? NotFound() : Ok(updated);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var removed = await ResourceService<PractitionerRoleDto>.RemoveAsync(id);
        // RemoveAsync reports success as a bool, and false maps to 404.
        return removed ? NoContent() : NotFound();
    }
}
