/*
 * Hands the route's patient id and the posted questionnaire to the injected IRiskScoringService
 * and returns its result as 200 OK. The controller adds no scoring logic of its own.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class RiskController(IRiskScoringService scoringService) : ControllerBase
{
    [HttpPost("{patientId}/assess")]
    public async Task<IActionResult> Assess(string patientId, [FromBody] QuestionnaireDto questionnaire)
    {
        var result = await scoringService.AssessAsync(patientId, questionnaire);
        return Ok(result);
    }
}
