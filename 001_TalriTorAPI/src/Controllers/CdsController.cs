using TalriTor.API.Data;
using TalriTor.API.Models;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class CdsController : ControllerBase
{
    private readonly ApplicationDbContext _db;
    private readonly CdsEvaluationService _evaluationService;

    public CdsController(ApplicationDbContext db, CdsEvaluationService evaluationService)
    {
        _db = db;
        _evaluationService = evaluationService;
    }

    [HttpPost("{patientId}/evaluate")]
    public async Task<IActionResult> Evaluate(string patientId)
    {
        var result = await _evaluationService.EvaluatePatientAsync(patientId);
        return Ok(result);
    }
}
