/*
 * Passes the patient list and a single patient's chart straight through from the injected
 * IMedplumFhirService. Each action awaits one call and returns whatever it yields as 200 OK.
 */
using TalriTor.API.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PatientsController(IMedplumFhirService medplumFhirService) : ControllerBase
{
    [HttpGet]
    public async Task<IActionResult> GetPatients()
    {
        var patients = await medplumFhirService.GetPatientListAsync();
        return Ok(patients);
    }

    [HttpGet("{id}/chart")]
    public async Task<IActionResult> GetChart(string id)
    {
        var chart = await medplumFhirService.GetPatientChartAsync(id);
        return Ok(chart);
    }
}
