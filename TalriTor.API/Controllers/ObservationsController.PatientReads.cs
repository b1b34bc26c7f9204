/*
 * Provides the two read endpoints for a patient's observations, querying _db.Observations. Each
 * action carries its own Authorize and route attributes and is gated by HasPatientAccess, imported
 * statically from PatientAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.Models;
using TalriTor.API.DTOs;
using static TalriTor.API.Services.PatientAccess;

namespace TalriTor.API.Controllers
{
    public partial class ObservationsController : ControllerBase
    {
        [Authorize]
        [HttpGet("api/patients/{patientId}/[controller]")]
        public async Task<IActionResult> GetAll(string patientId)
        {
            // A failed access check gets the same "Patient not found" reply as a missing patient,
            // so callers cannot tell the two apart.
            if (!await HasPatientAccess(patientId))
                return NotFound(new { message = "Patient not found" });

            var observations = await _db.Observations
                .Where(o => o.PatientId == patientId)
                .ToListAsync();

            return Ok(observations);
        }

        [Authorize]
        [HttpGet("api/patients/{patientId}/[controller]/{id}")]
        public async Task<IActionResult> GetById(string patientId, string id)
        {
            if (!await HasPatientAccess(patientId))
                return NotFound(new { message = "Patient not found" });

            // Observation ids are strings with no route constraint, so any id text reaches
            // FindAsync. The PatientId check then rejects records belonging to other patients.
            var observation = await _db.Observations.FindAsync(id);
            if (observation is null || observation.PatientId != patientId)
                return NotFound(new { message = "Observation not found" });

            return Ok(observation);
        }
    }
}
