/*
 * Serves GET api/CDS/{id}. It hands the id to the injected CDSService and returns the dashboard
 * that service builds, wrapped in Ok.
 */
using CDS.API.DTOs;
using CDS.API.Services;
using Microsoft.AspNetCore.Mvc;

namespace CDS.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class CDSController : ControllerBase
    {
        private readonly CDSService _cdsService;

        public CDSController(CDSService cdsService)
        {
            _cdsService = cdsService;
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetDashboard(string id)
        {
            var dashboard = await _cdsService.GetDashboard(id);
            return Ok(dashboard);
        }


    }
}
