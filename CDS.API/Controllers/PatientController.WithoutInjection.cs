/*
 * Exposes two GET endpoints under api/Patient: real/{id} returns the patient summary and
 * conditions/{id} the list of conditions, both read through FhirService and returned as 200 OK.
 */
using CDS.API.Services;

using Microsoft.AspNetCore.Mvc;

namespace CDS.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class PatientController : ControllerBase
{
    [HttpGet("real/{id}")]
    public async Task<IActionResult> GetRealPatient(string id)
    {
        var service = new FhirService();

        var patient =
            await service.GetPatientAsync(id);

        return Ok(patient);
    }
    [HttpGet("conditions/{id}")]
    public async Task<IActionResult>
        GetConditions(string id)
    {
        var service = new FhirService();

        var conditions =
            await service.GetConditionsAsync(id);

        return Ok(conditions);
    }
}
