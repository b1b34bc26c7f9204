/*
 * Exposes allergy records as HTTP endpoints over the AllergyIntolerance set of the database
 * context: two reads that project rows into AllergyResponseDto, plus patient-scoped create, update
 * and delete. Create writes both the flat columns and a serialized FHIR-style AllergyJson
 * document, while update changes only the columns. Reads look a record up by id alone. Writes need
 * the id and the route patient id to match the same row, and otherwise return 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers
{
    [ApiController]
    public partial class AllergiesController : ControllerBase
    {
        [HttpGet("api/allergies")]
        public async Task<IActionResult> GetAll()
        {
            // Returns every allergy of every patient, newest LastOccurrence first. The Select runs
            // inside the query, so only the mapped columns are read. The DTO's Severity comes from
            // the ReactionSeverity column.
            var allergies = await _context.AllergyIntolerance
                .OrderByDescending(x => x.LastOccurrence)
                .Select(a => new AllergyResponseDto
                {
                    Id = a.Id,
                    PatientId = a.PatientId,
                    Substance = a.Substance,
                    ClinicalStatus = a.ClinicalStatus,
                    VerificationStatus = a.VerificationStatus,
                    LastOccurrence = a.LastOccurrence,
                    Reaction = a.Reaction,
                    Severity = a.ReactionSeverity
                })
                .ToListAsync();

            return Ok(allergies);
        }

        [HttpGet("api/allergies/{id}")]
        public async Task<IActionResult> Get(string id)
        {
            // Matches on id only, so any patient's record can be fetched here. FirstOrDefaultAsync
            // yields null when no row has this id.
            var allergy = await _context.AllergyIntolerance
                .Where(a => a.Id == id)
                .Select(a => new AllergyResponseDto
                {
                    Id = a.Id,
                    PatientId = a.PatientId,
                    Substance = a.Substance,
                    ClinicalStatus = a.ClinicalStatus,
                    VerificationStatus = a.VerificationStatus,
                    LastOccurrence = a.LastOccurrence,
                    Reaction = a.Reaction,
                    Severity = a.ReactionSeverity
                })
                .FirstOrDefaultAsync();

            if (allergy == null) return NotFound();

            return Ok(allergy);
        }

        [HttpPost("api/patients/{patientId}/allergies")]
        public async Task<IActionResult> Create(string patientId, [FromBody] AllergyRequestDto request)
        {
            // The id is a fresh GUID string, and both status fields are fixed to active and
            // confirmed whatever the request holds. The substance text fills the code, display and
            // text of the coding, and the reaction text fills its manifestation coding. Severity
            // differs between the two copies: with Severity null, the JSON gets "mild", while the
            // ReactionSeverity column, and so the response, stay null.
            var entity = new AllergyIntolerance
            {
                Id = Guid.NewGuid().ToString(),
                PatientId = patientId,
                AllergyJson = JsonSerializer.Serialize(new
                {
                    resourceType = "AllergyIntolerance",
                    clinicalStatus = "active",
                    verificationStatus = "confirmed",
                    lastOccurrence = request.LastOccurrence,
                    code = new
                    {
                        coding = new[]
                        {
                            new { system = "http://snomed.info/sct", code = request.Substance, display = request.Substance }
                        },
                        text = request.Substance
                    },
                    reaction = new[]
                    {
                        new { manifestation = new[] { new { coding = new[] { new { system = "http://snomed.info/sct", code = request.Reaction, display = request.Reaction } } } }, severity = request.Severity ?? "mild" }
                    }
                }),
                Substance = request.Substance,
                ClinicalStatus = "active",
                VerificationStatus = "confirmed",
                LastOccurrence = request.LastOccurrence,
                Reaction = request.Reaction,
                ReactionSeverity = request.Severity
            };

            // Add only starts tracking the entity; nothing is stored until SaveChangesAsync runs.
            _context.AllergyIntolerance.Add(entity);
            await _context.SaveChangesAsync();

            var response = new AllergyResponseDto
            {
                Id = entity.Id,
                PatientId = entity.PatientId,
                Substance = request.Substance,
                ClinicalStatus = entity.ClinicalStatus,
                VerificationStatus = entity.VerificationStatus,
                LastOccurrence = entity.LastOccurrence,
                Reaction = entity.Reaction,
                Severity = entity.ReactionSeverity
            };

            // CreatedAtAction points the Location header at Get with this id, so the new record
            // can be read at api/allergies/{id}.
            return CreatedAtAction(nameof(Get), new { id = entity.Id }, response);
        }

        [HttpPut("api/patients/{patientId}/allergies/{id}")]
        public async Task<IActionResult> Update(string patientId, string id, [FromBody] AllergyRequestDto request)
        {
            // Both id and patient must match, so an id that exists under another patient gets 404
            // and is not changed.
            var entity = await _context.AllergyIntolerance.FirstOrDefaultAsync(a => a.Id == id && a.PatientId == patientId);
            if (entity == null) return NotFound();

            entity.PatientId = patientId;
            // Every column is overwritten from the request, nulls included. AllergyJson is not
            // rebuilt, so it keeps the values written at creation.
            entity.Substance = request.Substance;
            entity.ClinicalStatus = request.ClinicalStatus;
            entity.VerificationStatus = request.VerificationStatus;
            entity.LastOccurrence = request.LastOccurrence;
            entity.Reaction = request.Reaction;
            entity.ReactionSeverity = request.Severity;

            await _context.SaveChangesAsync();

            var response = new AllergyResponseDto
            {
                Id = entity.Id,
                PatientId = entity.PatientId,
                Substance = request.Substance,
                ClinicalStatus = entity.ClinicalStatus,
                VerificationStatus = entity.VerificationStatus,
                LastOccurrence = entity.LastOccurrence,
                Reaction = entity.Reaction,
                Severity = entity.ReactionSeverity
            };

            return Ok(response);
        }

        [HttpDelete("api/patients/{patientId}/allergies/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            // The same id-and-patient match as Update guards removal. A successful delete answers
            // 204 with no body.
            var entity = await _context.AllergyIntolerance.FirstOrDefaultAsync(a => a.Id == id && a.PatientId == patientId);
            if (entity == null) return NotFound();

            _context.AllergyIntolerance.Remove(entity);
            await _context.SaveChangesAsync();
            return NoContent();
        }
    }
}
