/*
 * Exposes clinical decision support endpoints to authenticated users. One runs a CdsEngine for a
 * patient the caller may access and reports whether it returned an alert. The other lists stored
 * alerts across all patients for admins, optionally filtered by text. Listed alerts are built from
 * CdsAlert columns plus card and quick action arrays parsed out of each row's AlertJson.
 */
using Microsoft.AspNetCore.Mvc;
using TalriTor.API.Data;
using Microsoft.AspNetCore.Authorization;
using TalriTor.API.Services;
using static TalriTor.API.Services.PatientAccess;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TalriTor.API.DTOs;
using System.Linq;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize]

    public partial class CdsController : ControllerBase
    {
        [HttpPost("{patientId}/evaluate")]
        public async Task<IActionResult> Evaluate(string patientId)
        {
            if (!await HasPatientAccess(patientId))
                return StatusCode(403);
            var reverseProxyUrl = "http://cds-proxy.example";
            var engine = new CdsEngine(patientId, reverseProxyUrl);

            var alert = await engine.EvaluateAndPersistAsync();

            if (alert == null)
                return Ok(new { result = "No alert generated" });

            return Ok(new { result = "Alert created", alert.Id });
        }

        /// <summary>
        /// A leading slash makes this route absolute, so it does not take the controller's api/Cds
        /// prefix. A caller counts as admin with an isAdmin claim of exactly 1 or true, or with the
        /// admin role. A missing claim fails the pattern.
        /// </summary>
        [HttpGet("/api/cdsalerts")]
        public async Task<IActionResult> GetAllAcrossPatients([FromQuery] string? search)
        {
            if (!(User.FindFirst("isAdmin")?.Value is "1" or "true" || User.IsInRole("admin")))
                return StatusCode(403);
            var q = _context.CdsAlert.AsQueryable();

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Search ignores case because both sides are lowercased. A blank or
                // whitespace-only search skips filtering.
                var s = search.Trim().ToLower();
                q = q.Where(a => a.AlertJson.ToLower().Contains(s));
            }

            var rows = await q
                .OrderByDescending(a => a.CreatedDateTime)
                .ToListAsync();

            // JSON parsing happens in memory, after ToListAsync. Each AlertJson must carry
            // top-level cdsCards and cdsQuickActions properties, because GetProperty throws
            // KeyNotFoundException when one is missing.
            var alerts = rows
                .Select(a => new CdsAlertResponseDto
                {
                    Id = a.Id,
                    RuleId = a.RuleId,
                    AlertType = a.AlertType,
                    Severity = a.Severity,
                    Status = a.Status,
                    CreatedDateTime = a.CreatedDateTime,
                    CdsCards = JsonDocument.Parse(a.AlertJson).RootElement
                        .GetProperty("cdsCards").Deserialize<List<CdsCardResponseDto>>(),
                    QuickActions = JsonDocument.Parse(a.AlertJson).RootElement
                        .GetProperty("cdsQuickActions").Deserialize<List<CdsQuickActionResponseDto>>(),
                    PatientId = a.PatientId
                })
                .ToList();

            return Ok(alerts);
        }

    }
}
