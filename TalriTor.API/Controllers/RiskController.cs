/*
 * Lists, reads, creates, updates and deletes risk assessments through static MockDataStore calls.
 * Every route is absolute (leading slash), so none depends on a controller-level route prefix. One
 * listing spans all patients and can be filtered by a search term, while the other actions are
 * nested under a patient id that is passed to the store together with the assessment id. Update
 * and Delete load the record first and return 404 when it is absent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TalriTor;
using TalriTor.API.Services;
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Authorization;
using RiskAssessment = TalriTor.API.Models.RiskAssessment;

namespace TalriTor.API.Controllers
{
    public partial class RiskController : ControllerBase
    {
        // =====================================================
        // GET ALL RISK ASSESSMENTS ACROSS ALL PATIENTS
        // =====================================================
        [HttpGet("/api/riskassessments")]
        public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
        {
            var all = await MockDataStore.GetAllRiskAssessmentsAcrossPatientsAsync();

            // A null or empty search returns every assessment unfiltered.
            if (!string.IsNullOrEmpty(search))
            {
                // Lowercasing the term once and each field per record makes the match
                // case-insensitive: "FIN" becomes "fin" and matches a Status of "Final".
                search = search.ToLower();
                // A record matches when its PatientId or Status contains the term; a null field
                // counts as no match through ?? false instead of throwing.
                all = all.Where(r =>
                    (r.PatientId?.ToLower().Contains(search) ?? false) ||
                    (r.Status?.ToLower().Contains(search) ?? false)
                ).ToList();
            }

            // patientName joins given and family names and trims the result: a missing Patient
            // gives " " trimmed to "", and a given name of "Ann" alone gives "Ann".
            return Ok(all.Select(r => new
            {
                id = r.Id,
                r.Status,
                r.OccurrenceDateTime,
                r.PerformerPractitionerId,
                r.NoteText,
                r.NoteAuthorPractitionerId,
                r.NoteTime,
                r.PatientId,
                patientName = $"{r.Patient?.GivenName} {r.Patient?.FamilyName}".Trim()
            }));
        }

        // =====================================================
        // GET RISK ASSESSMENT BY ID
        // =====================================================
        [HttpGet("/api/patients/{patientId}/riskassessments/{id}")]
        public async Task<IActionResult> Get(string patientId, string id)
        {
            // Both the patient id and the assessment id go to the store, so the route's patient is
            // part of the lookup.
            var assessment = await MockDataStore.GetRiskAssessmentByIdAsync(patientId, id);
            if (assessment == null)
                return NotFound();

            // Unlike the listing, this shape carries no patientName.
            return Ok(new
            {
                id = assessment.Id,
                assessment.Status,
                assessment.OccurrenceDateTime,
                assessment.PerformerPractitionerId,
                assessment.NoteText,
                assessment.NoteAuthorPractitionerId,
                assessment.NoteTime,
                assessment.PatientId
            });
        }

        // =====================================================
        // CREATE RISK ASSESSMENT
        // =====================================================
        [HttpPost("/api/patients/{patientId}/riskassessments")]
        public async Task<IActionResult> Create(string patientId, [FromBody] RiskAssessmentDto dto)
        {
            // PatientId comes from the route, not the body, and no Id is set here; the response
            // uses the Id on the object the store returns.
            var assessment = new RiskAssessment
            {
                PatientId = patientId,
                Status = dto.Status,
                OccurrenceDateTime = dto.OccurrenceDateTime,
                PerformerPractitionerId = dto.PerformerPractitionerId,
                NoteText = dto.NoteText,
                NoteAuthorPractitionerId = dto.NoteAuthorPractitionerId,
                NoteTime = dto.NoteTime
            };

            var created = await MockDataStore.CreateRiskAssessmentAsync(assessment);
            // Get's template needs both patientId and id, so both are supplied for the Location
            // header.
            return CreatedAtAction(nameof(Get), new { patientId, id = created.Id }, new { id = created.Id });
        }

        // =====================================================
        // UPDATE RISK ASSESSMENT
        // =====================================================
        [HttpPut("/api/patients/{patientId}/riskassessments/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] RiskAssessmentDto dto)
        {
            var existing = await MockDataStore.GetRiskAssessmentByIdAsync(patientId, id);
            if (existing == null)
                return NotFound();

            // Only these six fields change; Id and PatientId keep their stored values.
            existing.Status = dto.Status;
            existing.OccurrenceDateTime = dto.OccurrenceDateTime;
            existing.PerformerPractitionerId = dto.PerformerPractitionerId;
            existing.NoteText = dto.NoteText;
            existing.NoteAuthorPractitionerId = dto.NoteAuthorPractitionerId;
            existing.NoteTime = dto.NoteTime;

            await MockDataStore.UpdateRiskAssessmentAsync(existing);
            return NoContent();
        }

        // =====================================================
        // DELETE RISK ASSESSMENT
        // =====================================================
        [HttpDelete("/api/patients/{patientId}/riskassessments/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            // The existence check turns an unknown pair of ids into 404 before the delete runs.
            var existing = await MockDataStore.GetRiskAssessmentByIdAsync(patientId, id);
            if (existing == null)
                return NotFound();

            await MockDataStore.DeleteRiskAssessmentAsync(patientId, id);
            return NoContent();
        }
    }
}
