/*
 * Turns a patient's yes/no questionnaire into a stored RiskAssessment with fixed per-condition
 * probabilities, a point score and a level, and lists every assessment across patients. Both
 * actions require an authenticated caller. Assess looks up the patient by the string form of its
 * Guid, so Guid.Parse inside the initializer receives a valid value.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class RiskController : ControllerBase
{
    private readonly AppDbContext _db;

    public RiskController(AppDbContext db) => _db = db;

    [HttpPost("{patientId}/assess")]
    public async Task<IActionResult> Assess(string patientId, [FromBody] QuestionnaireDto questionnaire)
    {
        var patient = await _db.Patients.FirstOrDefaultAsync(p => p.Id.ToString() == patientId);
        if (patient == null)
            return NotFound(new { message = $"Patient {patientId} not found." });

        // Each risk is one of two constants chosen by a flag. For example, IsSmoker and
        // HasDiabetes true with HasKidneyDisease false gives AggregateScore 10, which falls in the
        // "<= 10" arm as Moderate, with DiabetesRisk 0.8 and KidneyInjuryRisk 0.2.
        var risk = new RiskAssessment
        {
            DiabetesRisk = questionnaire.HasDiabetes ? 0.8 : 0.2,
            HeartFailureRisk = questionnaire.HasSmoking ? 0.7 : 0.3,
            KidneyInjuryRisk = questionnaire.HasKidneyDisease ? 0.6 : 0.2,
            AggregateScore = (questionnaire.IsSmoker ? 5 : 0) + (questionnaire.HasDiabetes ? 5 : 0) + (questionnaire.HasKidneyDisease ? 5 : 0),
            PatientId = Guid.Parse(patientId)
        };
        // Five points a yes answer: none is Low, one or two Moderate, all three High.
        risk.RiskLevel = risk.AggregateScore switch { 0 => "Low", <= 10 => "Moderate", _ => "High" };

        _db.RiskAssessments.Add(risk);
        await _db.SaveChangesAsync();
        return Ok(risk);
    }

    /// <summary>
    /// The absolute path does not use the api/risk prefix. All assessments are loaded with their
    /// patients, then projected in memory without the aggregate score.
    /// </summary>
    [HttpGet("/api/riskassessments")]
    public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
    {
        var risks = await _db.RiskAssessments
            .Include(r => r.Patient)
            .ToListAsync();
        var results = risks.Select(r => new
        {
            r.Id,
            r.PatientId,
            r.DiabetesRisk,
            r.HeartFailureRisk,
            r.KidneyInjuryRisk,
            r.RiskLevel,
            r.CreatedAt
        });
        return Ok(results);
    }
}
