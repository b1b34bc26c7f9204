/*
 * Serves care plans without storing them. Create builds one result from the request, and
 * GetByPatient returns two fixed plans for whatever patient id it is given. When GenerateWithAi is
 * set, the request's notes and actions are ignored. In that case a preset three-action draft comes
 * back marked view-only with a reason. Otherwise the caller's notes and actions are echoed back as
 * editable. Timestamps are taken from UTC now when each call runs.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;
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
        // The flag alone picks the branch. PatientId is copied in both branches, so an AI request
        // still ties the preset draft to the caller's patient.
        var result = request.GenerateWithAi
            ? new CarePlanResultDto
            {
                PatientId = request.PatientId,
                Notes = "AI care plan draft saved in preview mode.",
                PlannedActions = new List<string>
                {
                    "Complete A1c test within 2 weeks",
                    "Schedule diabetes care management visit",
                    "Recommend statin therapy"
                },
                AssistedByAi = true,
                ViewOnly = true,
                ViewOnlyReason = "Care plans created with AI are view-only in this implementation and cannot be modified.",
                CreatedAt = DateTime.UtcNow
            }
            : new CarePlanResultDto
            {
                PatientId = request.PatientId,
                Notes = request.Notes,
                PlannedActions = request.PlannedActions,
                AssistedByAi = false,
                ViewOnly = false,
                ViewOnlyReason = null,
                CreatedAt = DateTime.UtcNow
            };

        return Ok(result);
    }

    [HttpGet("{patientId}")]
    public async Task<IActionResult> GetByPatient(string patientId)
    {
        // Both plans are rebuilt on every request, dated two hours and one hour before now, so the
        // AI draft always sorts earlier than the manual note.
        var plans = new[]
        {
            new CarePlanResultDto
            {
                PatientId = patientId,
                Notes = "AI care plan draft saved in preview mode.",
                PlannedActions = new List<string>
                {
                    "Complete A1c test within 2 weeks",
                    "Schedule diabetes care management visit",
                    "Recommend statin therapy"
                },
                AssistedByAi = true,
                ViewOnly = true,
                ViewOnlyReason = "Care plans created with AI are view-only in this implementation and cannot be modified.",
                CreatedAt = DateTime.UtcNow.AddHours(-2)
            },
            new CarePlanResultDto
            {
                PatientId = patientId,
                Notes = "Manual care planning note.",
                PlannedActions = new List<string> { "Call patient for follow-up" },
                AssistedByAi = false,
                ViewOnly = false,
                ViewOnlyReason = null,
                CreatedAt = DateTime.UtcNow.AddHours(-1)
            }
        };

        return Ok(plans);
    }
}
