using Microsoft.AspNetCore.Mvc;
using CDS.API.Services;

namespace CDS.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PatientController : ControllerBase
    {
        private readonly FhirService _fhirService;

        public PatientController(FhirService fhirService)
        {
            _fhirService = fhirService;
        }

        [HttpGet("real/{id}")]
        public async Task<IActionResult> GetRealPatient(string id)
        {
            var patient = await _fhirService.GetPatientAsync(id);

            return Ok(patient);
        }
        [HttpGet("conditions/{id}")]
        public async Task<IActionResult> GetConditions(string id)
        {
            var conditions =
                await _fhirService.GetConditionsAsync(id);

            return Ok(conditions);
        }
    }
}
