using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TalriTor;
using TalriTor.API.Services;
using TalriTor.API.DTOs;
using Microsoft.AspNetCore.Authorization;
using RiskAssessment = TalriTor.API.Models.RiskAssessment;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Authorize]
    public class RiskController : ControllerBase
    {
        // =====================================================
        // GET ALL RISK ASSESSMENTS ACROSS ALL PATIENTS
        // =====================================================
        [HttpGet("/api/riskassessments")]
        public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
        {
            var all = await MockDataStore.GetAllRiskAssessmentsAcrossPatientsAsync();

            if (!string.IsNullOrEmpty(search))
            {
                search = search.ToLower();
                all = all.Where(r =>
                    (r.PatientId?.ToLower().Contains(search) ?? false) ||
                    (r.Status?.ToLower().Contains(search) ?? false) ||
                    (r.Score?.ToString().Contains(search) ?? false)
                ).ToList();
            }

            return Ok(all.Select(r => new
            {
                id = r.Id,
                r.Description,
                r.Score,
                r.Status,
                r.DateAssessed,
                r.NnnMappings,
                r.EvidenceTable,
                r.ClinicianRecommendation,
                r.PatientId,
                patientName = r.Description?.Replace("Risk: ", "") ?? ""
            }));
        }

        // =====================================================
        // GET RISK ASSESSMENT BY ID
        // =====================================================
        [HttpGet("/api/patients/{patientId}/riskassessments/{id}")]
        public async Task<IActionResult> Get(string patientId, string id)
        {
            var assessment = await MockDataStore.GetRiskAssessmentByIdAsync(patientId, id);
            if (assessment == null)
                return NotFound();

            return Ok(new
            {
                id = assessment.Id,
                assessment.Description,
                assessment.Score,
                assessment.Status,
                assessment.DateAssessed,
                assessment.NnnMappings,
                assessment.EvidenceTable,
                assessment.ClinicianRecommendation,
                assessment.PatientId
            });
        }

        // =====================================================
        // RULE ENGINE: CALCULATE SCORE
        // =====================================================
        [HttpPost("/api/risk/{patientId}/assess")]
        public async Task<IActionResult> Assess(string patientId, [FromBody] QuestionnaireDto questionnaire)
        {
            var result = await RuleEngine.Evaluate(questionnaire);
            return Ok(new
            {
                result.Score,
                result.Status,
                result.NnnMappings,
                result.EvidenceTable,
                result.Recommendation
            });
        }

        // =====================================================
        // CREATE RISK ASSESSMENT
        // =====================================================
        [HttpPost("/api/patients/{patientId}/riskassessments")]
        public async Task<IActionResult> Create(string patientId, [FromBody] RiskAssessmentDto dto)
        {
            var assessment = new RiskAssessment
            {
                Id = dto.Id ?? Guid.NewGuid().ToString(),
                PatientId = patientId,
                Description = dto.Description,
                Score = dto.Score,
                Status = dto.Status,
                DateAssessed = dto.DateAssessed,
                NnnMappings = dto.NnnMappings,
                EvidenceTable = dto.EvidenceTable,
                ClinicianRecommendation = dto.ClinicianRecommendation
            };

            var created = await MockDataStore.CreateRiskAssessmentAsync(assessment);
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

            existing.Description = dto.Description;
            existing.Score = dto.Score;
            existing.Status = dto.Status;
            existing.DateAssessed = dto.DateAssessed;
            existing.NnnMappings = dto.NnnMappings;
            existing.EvidenceTable = dto.EvidenceTable;
            existing.ClinicianRecommendation = dto.ClinicianRecommendation;

            await MockDataStore.UpdateRiskAssessmentAsync(existing);
            return NoContent();
        }

        // =====================================================
        // DELETE RISK ASSESSMENT
        // =====================================================
        [HttpDelete("/api/patients/{patientId}/riskassessments/{id}")]
        public async Task<IActionResult> Delete(string patientId, string id)
        {
            var existing = await MockDataStore.GetRiskAssessmentByIdAsync(patientId, id);
            if (existing == null)
                return NotFound();

            await MockDataStore.DeleteRiskAssessmentAsync(patientId, id);
            return NoContent();
        }
    }
}
