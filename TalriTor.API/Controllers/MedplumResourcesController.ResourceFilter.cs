using System.Security.Claims;
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/medplum/resources")]
[Authorize]
public class MedplumResourcesController : ControllerBase
{
    /// <summary>
    /// List available FHIR resource types. Admin only.
    /// </summary>
    [HttpGet("types")]
    public IActionResult GetTypes()
    {
        if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
            return StatusCode(403);
        return Ok(new 
        { 
            message = "Available FHIR resource types",
            resourceTypes = ResourceFilter.AllResources
        });
    }

    /// <summary>
    /// Query a FHIR resource type. Patient-scoped queries require a patientId param.
    /// Organization admins are scoped to their own org.
    /// </summary>
    [HttpGet("{resourceType}")]
    public async Task<IActionResult> Get(string resourceType, [FromQuery] string? patientId = null)
    {
        return await MedplumResourceService.GetResourceAsync(resourceType, patientId, User);
    }
}
