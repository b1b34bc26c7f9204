/*
 * Lists a fixed set of FHIR resource types and fetches resources of one type for authorized
 * callers, optionally filtered by patient, through the injected Medplum service. The requested
 * type is matched against that list before any service call. Service failures are turned into 400
 * or 503 responses.
 */
using System.Text.Json;
using TalriTor.API.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/medplum/resources")]
[Authorize]
public class MedplumResourcesController : ControllerBase
{
    /// <summary>
    /// Both GetTypes and Get read this list, so a type added here is both advertised and fetchable.
    /// </summary>
    private static readonly string[] SupportedResources =
    [
        "Patient",
        "Condition",
        "Observation",
        "AllergyIntolerance",
        "MedicationRequest",
        "Encounter",
        "Organization",
        "Location",
        "Practitioner",
        "PractitionerRole",
        "ServiceRequest",
        "RiskAssessment",
        "CarePlan"
    ];

    private readonly IMedplumFhirService _medplum;

    public MedplumResourcesController(IMedplumFhirService medplum)
    {
        _medplum = medplum;
    }

    [HttpGet("types")]
    public IActionResult GetTypes() => Ok(new { supportedResources = SupportedResources, reportResources = new[] { "CDSAlert" } });

    [HttpGet("{resourceType}")]
    public async Task<IActionResult> Get(string resourceType, [FromQuery] string? patientId = null)
    {
        // Matching ignores case, so "patient" resolves to "Patient", and that spelling is what
        // reaches the service and the response.
        var supported = SupportedResources.FirstOrDefault(x =>
            x.Equals(resourceType, StringComparison.OrdinalIgnoreCase));
        if (supported is null)
            return BadRequest(new { message = $"Unsupported resource type '{resourceType}'.", supported = SupportedResources });

        try
        {
            var resources = await _medplum.GetMedplumResourcesAsync(supported, patientId);
            return Ok(new
            {
                resourceType = supported,
                patientId,
                count = resources.Count,
                resources
            });
        }
        catch (ArgumentException ex)
        {
            return BadRequest(new { message = ex.Message });
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException from the service becomes a 503 response.
            return StatusCode(StatusCodes.Status503ServiceUnavailable, new { message = ex.Message });
        }
    }
}
