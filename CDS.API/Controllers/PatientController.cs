/*
 * Read-only GET endpoints under api/Patient. Each one passes its route value to a single
 * FhirService method and wraps the result in Ok. Nothing here validates the id or catches
 * exceptions, so failures inside the service propagate to the framework's error handling.
 */
using CDS.API.Models;
using CDS.API.Services;
using Microsoft.AspNetCore.Mvc;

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
        /// <summary>
        /// The literal "real/" segment keeps this route apart from the other id-based routes in
        /// this controller.
        /// </summary>
        [HttpGet("real/{id}")]
        public async Task<IActionResult> GetRealPatient(string id)
        {
            var patient = await _fhirService.GetPatientAsync(id);
            return Ok(patient);
        }


        // FHIR DYNAMIC APIs
        [HttpGet("conditions/{id}")]
        public async Task<IActionResult> GetConditions(string id)
        {
            // The result from the service is returned as it is, with no filtering or mapping.
            var result = await _fhirService.GetConditionsAsync(id);
            return Ok(result);
        }
        [HttpGet("allergies/{id}")]
        public async Task<IActionResult> GetAllergies(string id)
        {
            var result = await _fhirService.GetAllergiesAsync(id);
            return Ok(result);
        }
        [HttpGet("medications/{id}")]
        public async Task<IActionResult> GetMedications(string id)
        {
            var result = await _fhirService.GetMedicationsAsync(id);
            return Ok(result);
        }
        [HttpGet("observations/{id}")]
        public async Task<IActionResult> GetObservations(string id)
        {
            return Ok(await _fhirService.GetObservationsAsync(id));
        }
        /// <summary>
        /// This route name is singular, unlike the plural routes around it, so callers must use
        /// "encounter".
        /// </summary>
        [HttpGet("encounter/{id}")]
        public async Task<IActionResult> GetEncounter(string id)
        {
            return Ok(await _fhirService.GetEncounterAsync(id));
        }
        [HttpGet("servicerequests/{id}")]
        public async Task<IActionResult> GetServiceRequests(string id)
        {
            return Ok(await _fhirService.GetServiceRequestsAsync(id));
        }
        /// <summary>
        /// This route takes no id, and its fixed "patientcount" segment does not clash with the
        /// routes that end in {id}.
        /// </summary>
        [HttpGet("patientcount")]
        public async Task<IActionResult> GetPatientCount()
        {
            // The count goes back as a bare value rather than inside an object.
            var count = await _fhirService.GetPatientCountAsync();
            return Ok(count);
        }





    }
}
