using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class CdsController : ControllerBase
{
    [HttpPost("{patientId}/evaluate")]
    public async Task<IActionResult> Evaluate(string patientId)
    {
        // Every patient id gets the same three alert strings, stamped with the current UTC time,
        // and nothing about the patient is looked up.
        var result = new CdsEvaluationResultDto
        {
            PatientId = patientId,
            EvaluatedAt = DateTime.UtcNow,
            Alerts = new List<string>
            {
                "Patient with diabetes may qualify for A1c screening",
                "Patient over 65 should have fall risk assessment",
                "Consider statin therapy for cardiovascular risk reduction"
            }
        };

        return Ok(result);
    }
}
