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

namespace TalriTor.API.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/patients/{patientId}/[controller]")]
    public partial class ObservationsController : ControllerBase
    {
        /// <summary>
        /// Lists every observation of one patient; none found gives 200 with an empty list.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetAll(string patientId)
        {
            // Runs before the observation query so a missing patient always gets "Patient not
            // found".
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var observations = await DataStore.Db.Observations
                .Where(o => o.PatientId == patientId)
                .ToListAsync();

            return Ok(observations);
        }

        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetById(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // FindAsync ignores patientId, so ownership is confirmed separately below.
            var observation = await DataStore.Db.Observations.FindAsync(id);
            // Missing and foreign observations share one 404, so ids of other patients are not
            // exposed.
            if (observation is null || observation.PatientId != patientId)
                return NotFound(new { message = "Observation not found" });

            return Ok(observation);
        }

        [HttpPost]
        public async Task<IActionResult> Create(string patientId, [FromBody] ObservationRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // PatientId comes from the route; Value and Unit are stored as sent, with no checks
            // made here.
            var observation = new Observation
            {
                PatientId = patientId,
                Category = request.Category,
                Code = request.Code,
                Display = request.Display,
                Value = request.Value,
                Unit = request.Unit,
                EffectiveDate = request.EffectiveDate,
                Status = request.Status
            };

            DataStore.Db.Observations.Add(observation);
            await DataStore.Db.SaveChangesAsync();

            // observation.Id is read only after SaveChangesAsync has assigned it.
            return CreatedAtAction(nameof(GetById), new { patientId, id = observation.Id }, observation);
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(string patientId, int id, [FromBody] ObservationRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var observation = await DataStore.Db.Observations.FindAsync(id);
            // Stops an update from reaching another patient's observation.
            if (observation is null || observation.PatientId != patientId)
                return NotFound(new { message = "Observation not found" });

            // Full replace of all seven fields from the request body.
            observation.Category = request.Category;
            observation.Code = request.Code;
            observation.Display = request.Display;
            observation.Value = request.Value;
            observation.Unit = request.Unit;
            observation.EffectiveDate = request.EffectiveDate;
            observation.Status = request.Status;

            await DataStore.Db.SaveChangesAsync();

            return Ok(observation);
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var observation = await DataStore.Db.Observations.FindAsync(id);
            // Ownership is checked before Remove, so the wrong patient's URL deletes nothing.
            if (observation is null || observation.PatientId != patientId)
                return NotFound(new { message = "Observation not found" });

            DataStore.Db.Observations.Remove(observation);
            await DataStore.Db.SaveChangesAsync();

            return NoContent();
        }
    }
}
