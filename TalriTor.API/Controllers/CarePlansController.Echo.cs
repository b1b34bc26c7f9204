/*
 * Returns care-plan objects without touching any store. Create echoes the request fields with a
 * new id and the current UTC time. GetByPatient returns one fixed plan for whatever patient id it
 * is given.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Data;
using TalriTor.API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class CarePlansController : ControllerBase
{
    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreateCarePlanRequestDto request)
    {
        // Awaiting an already-completed task lets the method run synchronously while keeping its
        // async signature.
        await Task.CompletedTask;

        var carePlan = new
        {
            id = Guid.NewGuid(),
            request.PatientId,
            request.ConditionId,
            request.Intent,
            request.Description,
            createdDateUtc = DateTime.UtcNow
        };

        return Ok(carePlan);
    }

    [HttpGet("{patientId}")]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        await Task.CompletedTask;

        var carePlans = new[]
        {
            new
            {
                // A new Guid is made on each call, so the same plan gets a different id on every
                // request. Its creation time is set to six days before now.
                id = Guid.NewGuid(),
                patientId,
                conditionId = "cond-101",
                intent = "screening",
                description = "A1C, lipid panel, follow-up in 30 days",
                createdDateUtc = DateTime.UtcNow.AddDays(-6)
            }
        };

        return Ok(carePlans);
    }
}
