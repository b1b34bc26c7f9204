/*
 * Exposes GET api/CDS/{id}, which builds the dashboard for the patient id in the route through
 * CDSService and returns it as 200 OK.
 */
using CDS.API.Services;

using Microsoft.AspNetCore.Mvc;

namespace CDS.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class CDSController : ControllerBase
{
    [HttpGet("{id}")]
    public async Task<IActionResult>
        GetDashboard(string id)
    {
        var service = new CDSService();

        var result =
            await service.GetDashboard(id);

        return Ok(result);
    }
}
