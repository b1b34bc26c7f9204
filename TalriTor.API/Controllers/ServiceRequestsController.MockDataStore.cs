/*
 * Handles service requests for authorized callers, listing across all patients and reading,
 * creating, updating and deleting under a patient path, all through static MockDataStore calls.
 * There is no class-level route, so each action carries its full relative template. The store's
 * objects are returned without projection, and Create and Update copy the same eight DTO fields
 * onto the model.
 */
using System.Threading.Tasks;
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalriTor.API.Services;

namespace TalriTor.API.Controllers
{

    /// <summary>
    /// The class-level Authorize attribute applies to every action below.
    /// </summary>
    [ApiController]
    [Authorize]
    public class ServiceRequestsController : ControllerBase
    {
        // =====================================================
        // GET ALL SERVICE REQUESTS ACROSS ALL PATIENTS
        // =====================================================
        [HttpGet("api/servicerequests")]
        public async Task<IActionResult> GetAll()
        {
            // Objects are serialized as the store returns them, so every public property of the
            // model reaches the caller.
            var all = await MockDataStore.GetAllServiceRequestsAsync();
            return Ok(all);
        }

        // =====================================================
        // GET SERVICE REQUEST BY ID
        // =====================================================
        [HttpGet("api/patients/{patientId}/servicerequests/{id}")]
        public async Task<IActionResult> Get(string patientId, string id)
        {
            var sr = await MockDataStore.GetServiceRequestByIdAsync(patientId, id);
            if (sr == null)
                return NotFound();
            // Unlike RiskController, no anonymous projection is applied, so the response follows
            // the model's own shape.
            return Ok(sr);
        }

        // =====================================================
        // CREATE SERVICE REQUEST
        // =====================================================
        [HttpPost("api/patients/{patientId}/servicerequests")]
        public async Task<IActionResult> Create(string patientId, [FromBody] ServiceRequestDto dto)
        {
            // Id falls back to a new GUID only when the DTO's Id is null, and PatientId always
            // comes from the route.
            var sr = new TalriTor.API.Models.ServiceRequest
            {
                Id = dto.Id ?? Guid.NewGuid().ToString(),
                PatientId = patientId,
                Date = dto.Date,
                HealthCareService = dto.HealthCareService,
                Category = dto.Category,
                ActionCode = dto.ActionCode,
                Code = dto.Code,
                Description = dto.Description,
                FhirResourceType = dto.FhirResourceType,
                FhirReferenceId = dto.FhirReferenceId
            };

            var created = await MockDataStore.CreateServiceRequestAsync(sr);
            // The Location header uses both route keys that Get needs, and the body is the full
            // created request.
            return CreatedAtAction(nameof(Get), new { patientId, id = created.Id }, created);
        }

        // =====================================================
        // UPDATE SERVICE REQUEST
        // =====================================================
        [HttpPut("api/patients/{patientId}/servicerequests/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] ServiceRequestDto dto)
        {
            // Both the patient and request ids go to the store, so a request is addressed through
            // its patient.
            var existing = await MockDataStore.GetServiceRequestByIdAsync(patientId, id);
            if (existing == null)
                return NotFound();

            // Id and PatientId are not touched, so an update cannot re-key or move a request to
            // another patient.
            existing.Date = dto.Date;
            existing.HealthCareService = dto.HealthCareService;
            existing.Category = dto.Category;
            existing.ActionCode = dto.ActionCode;
            existing.Code = dto.Code;
            existing.Description = dto.Description;
            existing.FhirResourceType = dto.FhirResourceType;
            existing.FhirReferenceId = dto.FhirReferenceId;

            await MockDataStore.UpdateServiceRequestAsync(existing);
            return NoContent();
        }

        // =====================================================
        // DELETE SERVICE REQUEST
        // =====================================================
        [HttpDelete("api/patients/{patientId}/servicerequests/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            // Loading first gives 404 for an unknown pair of ids before the delete call.
            var existing = await MockDataStore.GetServiceRequestByIdAsync(patientId, id);
            if (existing == null)
                return NotFound();

            await MockDataStore.DeleteServiceRequestAsync(patientId, id);
            return NoContent();
        }
    }
}
