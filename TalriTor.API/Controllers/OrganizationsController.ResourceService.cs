/*
 * Thin CRUD and sync endpoints for organizations, each delegating to the generic ResourceService
 * for OrganizationDto and turning null or false results into HTTP status codes.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class OrganizationsController : ControllerBase
{
    [HttpGet]
    public async Task<IActionResult> GetAll() => Ok(await ResourceService<OrganizationDto>.GetAllAsync());

    [HttpGet("{id}")]
    public async Task<IActionResult> Get(string id)
    {
        var org = await ResourceService<OrganizationDto>.GetByIdAsync(id);
        return org is null ? NotFound() : Ok(org);
    }

    [HttpPost]
    public async Task<IActionResult> Create(OrganizationDto dto)
    {
        // Success returns 200 with the created DTO rather than 201. A null result means the create
        // failed and becomes 502.
        var created = await ResourceService<OrganizationDto>.CreateAsync(dto);
        return created is null ? StatusCode(502, new { error = "Medplum create failed" }) : Ok(created);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, OrganizationDto dto)
    {
        // The record copy replaces any Id in the body with the route id, so the URL decides which
        // organization is updated.
        var updated = await ResourceService<OrganizationDto>.UpdateAsync(dto with { Id = id });
        return updated is null ? NotFound() : Ok(updated);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var removed = await ResourceService<OrganizationDto>.RemoveAsync(id);
        return removed ? NoContent() : NotFound();
    }

    [HttpPost("sync-from-medplum")]
    public async Task<IActionResult> SyncFromMedplum() => Ok(await ResourceService<OrganizationDto>.SyncFromMedplumAsync());
}
