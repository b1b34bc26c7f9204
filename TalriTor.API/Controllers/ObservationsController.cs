/*
 * Exposes HTTP endpoints that list, read, create, update and delete observation records in the
 * application database, plus one endpoint that imports observations pulled from Medplum. Writes
 * take the patient from the route rather than the request body. Create and update pass the entity
 * through the validation service before saving, and return its notes alongside the record. Lookups
 * for update and delete match on both observation id and patient id. Every action uses the
 * request-scoped database context and ends with a single SaveChangesAsync when it writes.
 */
using TalriTor.API.Models;
using TalriTor.API.Data;
using TalriTor.API.Services.Interfaces;
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers
{
    [ApiController]
    public partial class ObservationsController : ControllerBase
    {
        private readonly ApplicationDbContext _db;
        private readonly IValidationService _validation;
        private readonly IMedplumFhirService _medplumFhirService;

        public ObservationsController(ApplicationDbContext db, IValidationService validation, IMedplumFhirService medplumFhirService)
        {
            _db = db;
            _validation = validation;
            _medplumFhirService = medplumFhirService;
        }

        [HttpGet("api/observations")]
        public async Task<IActionResult> GetAll()
        {
            // Projects each row straight into the list DTO, so only these columns are sent back. A
            // linked patient named Ana Ruiz becomes "Ana Ruiz", and a row with no patient gets an
            // empty name.
            var observations = await _db.Observation
                .Include(x => x.Patient)
                .AsNoTracking()
                .Select(o => new ObservationListDto
                {
                    Id = o.Id,
                    PatientId = o.PatientId,
                    PatientName = o.Patient != null ? $"{o.Patient.GivenName} {o.Patient.FamilyName}" : string.Empty,
                    ObservationCode = o.ObservationCode,
                    ObservationDisplay =  o.ObservationDisplay ?? string.Empty,
                    Status = o.Status,
                    InterpretationDisplay = o.InterpretationDisplay,
                    EffectiveDateTime = o.EffectiveDateTime
                })
                .ToListAsync();
            return Ok(observations);
        }

        [HttpGet("api/observations/{id}")]
        public async Task<IActionResult> Get(string id)
        {
            // Returns the whole entity, not the list DTO. No-tracking is used because the row is
            // only read.
            var observation = await _db.Observation
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);
            if (observation == null) return NotFound();
            return Ok(observation);
        }
       
        [HttpPost("api/patients/{patientId}/observations")]
        public async Task<IActionResult> Create(string patientId, [FromBody] ObservationRequestDto request)
        {
            // Ensure the request is linked to the correct patient
            request.PatientId = patientId;

            // Create the observation using the request DTO
            var observation = new Observation
            {
                Status = request.Status,
                CategoryCode = request.CategoryCode,
                CategoryDisplay = request.CategoryDisplay,
                ObservationCode = request.ObservationCode,
                ObservationDisplay = request.ObservationDisplay,
                PatientId = request.PatientId,
                PerformerPractitionerId = request.PerformerPractitionerId?.ToString(),
                EffectiveDateTime = request.EffectiveDateTime,
                Issued = request.Issued,
                NoteText = request.NoteText,
                NoteAuthorPractitionerId = request.NoteAuthorPractitionerId?.ToString(),
                NoteTime = request.NoteTime,
                InterpretationCode = request.InterpretationCode,
                InterpretationDisplay = request.InterpretationDisplay,
                CreatedBy = "System",
                CreatedDate = DateTime.UtcNow
            };

            // The validation service runs before Add and SaveChangesAsync, so any change it makes
            // to the entity is saved, and its notes are returned to the caller.
            var notes = _validation.ValidateAndNormalizeObservation(observation);

            _db.Observation.Add(observation);
            await _db.SaveChangesAsync();

            // The observation Id is read after SaveChangesAsync, so any key the store assigns is
            // present. The Location header points at Get, and the body wraps the entity together
            // with the validation notes.
            return CreatedAtAction(nameof(Get), new { id = observation.Id }, new { observation, notes });
        }

        [HttpPut("api/patients/{patientId}/observations/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] ObservationRequestDto request)
        {
            // Ensure the request is linked to the correct patient
            request.PatientId = patientId;

            // Matching on patientId as well as id means an observation under another patient
            // returns 404. The entity is tracked here, unlike in Get, so the changes below are
            // written by SaveChangesAsync.
            var observation = await _db.Observation.FirstOrDefaultAsync(x => x.Id == id && x.PatientId == patientId);
            if (observation == null) return NotFound();

            // Update the observation properties using the request DTO
            observation.Status = request.Status;
            // Each listed field is replaced from the request, so a field left out of the body
            // takes the DTO's default value instead of keeping the stored one.
            observation.CategoryCode = request.CategoryCode;
            observation.CategoryDisplay = request.CategoryDisplay;
            observation.ObservationCode = request.ObservationCode;
            observation.ObservationDisplay = request.ObservationDisplay;
            observation.PatientId = request.PatientId;
            observation.PerformerPractitionerId = request.PerformerPractitionerId?.ToString();
            observation.EffectiveDateTime = request.EffectiveDateTime;
            observation.Issued = request.Issued;
            observation.NoteText = request.NoteText;
            observation.NoteAuthorPractitionerId = request.NoteAuthorPractitionerId?.ToString();
            observation.NoteTime = request.NoteTime;
            observation.InterpretationCode = request.InterpretationCode;
            observation.InterpretationDisplay = request.InterpretationDisplay;
            observation.UpdatedBy = "System";
            observation.UpdatedDate = DateTime.UtcNow;

            // Validation runs after the new values are applied and before saving, as in Create.
            var notes = _validation.ValidateAndNormalizeObservation(observation);
            await _db.SaveChangesAsync();

            return Ok(new { observation, notes });
        }

        [HttpDelete("api/patients/{patientId}/observations/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            // Uses the same id-and-patient match as Update, so a route pairing the wrong patient
            // with an id deletes nothing and returns 404.
            var observation = await _db.Observation.FirstOrDefaultAsync(x => x.Id == id && x.PatientId == patientId);
            if (observation == null) return NotFound();

            _db.Observation.Remove(observation);
            await _db.SaveChangesAsync();
            return NoContent();
        }

        [HttpPost("api/observations/sync-from-medplum")]
        public async Task<IActionResult> SyncFromMedplum()
        {
            var observations = await _medplumFhirService.PullAllObservationsFromMedplumAsync();
            var imported = 0;
            foreach (var observation in observations)
            {
                // A pulled observation is skipped when a stored row already has its MedplumId. For
                // example, if Medplum returns 5 observations and 2 of them are already stored, 3
                // are added and imported is 3.
                var exists = await _db.Observation.AnyAsync(x => x.MedplumId == observation.MedplumId);
                if (!exists)
                {
                    _db.Observation.Add(observation);
                    imported++;
                }
            }
            // One SaveChangesAsync commits all queued inserts together after the loop.
            await _db.SaveChangesAsync();
            return Ok(new { imported });
        }
    }
}
