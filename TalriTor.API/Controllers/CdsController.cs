/*
 * Runs clinical decision support rules for a patient through the injected rules-engine service and
 * returns the result. A KeyNotFoundException from the service becomes a 404 carrying the
 * exception's message.
 */
using TalriTor.API.Data;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class CdsController : ControllerBase
{
    private readonly ApplicationDbContext _db;
    private readonly ICdsRulesEngineService _evaluationService;

    public CdsController(ApplicationDbContext db, ICdsRulesEngineService evaluationService)
    {
        _db = db;
        _evaluationService = evaluationService;
    }

    [HttpPost("{patientId}/evaluate")]
    public async Task<IActionResult> Evaluate(string patientId)
    {
        try
        {
            // Any other exception from the service is not caught here and propagates.
            var result = await _evaluationService.EvaluateAsync(patientId);
            return Ok(result);
        }
        catch (KeyNotFoundException ex)
        {
            return NotFound(new { message = ex.Message });
        }
    }
}
