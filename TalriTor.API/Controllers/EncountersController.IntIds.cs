/*
 * Gives the same nested create, read, update and delete pattern for encounter records under
 * api/patients/{patientId}/Encounters, restricted to authenticated users. PatientExists gates
 * every action. Reads filter or key-load from DataStore.Db.Encounters, and writes commit through
 * SaveChangesAsync. A record is only returned, changed or removed when its PatientId equals the
 * route's patient id.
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

namespace TalriTor.API.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/patients/{patientId}/[controller]")]
    public partial class EncountersController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetAll(string patientId)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var encounters = await DataStore.Db.Encounters
                .Where(e => e.PatientId == patientId)
                .ToListAsync();

            return Ok(encounters);
        }

        /// <summary>
        /// The int constraint keeps non-numeric ids such as "abc" from reaching this action.
        /// Routing answers 404 for them before the patient check runs.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetById(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var encounter = await DataStore.Db.Encounters.FindAsync(id);
            // A real encounter whose PatientId belongs to another patient is treated as not found.
            // Its existence is not revealed through a foreign patient's path.
            if (encounter is null || encounter.PatientId != patientId)
                return NotFound(new { message = "Encounter not found" });

            return Ok(encounter);
        }

        [HttpPost]
        public async Task<IActionResult> Create(string patientId, [FromBody] EncounterRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // PatientId comes from the route, not the body, so a request cannot file an encounter
            // under a different patient. Id is left unset for the store to assign.
            var encounter = new Encounter
            {
                PatientId = patientId,
                Code = request.Code,
                Display = request.Display,
                Class = request.Class,
                Status = request.Status,
                Reason = request.Reason,
                Date = request.Date
            };

            DataStore.Db.Encounters.Add(encounter);
            await DataStore.Db.SaveChangesAsync();

            // 201 Created, with the saved entity as the body and a Location built from GetById's
            // route, for example api/patients/p1/Encounters/12 for key 12.
            return CreatedAtAction(nameof(GetById), new { patientId, id = encounter.Id }, encounter);
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(string patientId, int id, [FromBody] EncounterRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var encounter = await DataStore.Db.Encounters.FindAsync(id);
            if (encounter is null || encounter.PatientId != patientId)
                return NotFound(new { message = "Encounter not found" });

            // All six request fields overwrite the tracked entity, which makes this a full
            // replacement rather than a partial patch. PatientId is never changed here.
            encounter.Code = request.Code;
            encounter.Display = request.Display;
            encounter.Class = request.Class;
            encounter.Status = request.Status;
            encounter.Reason = request.Reason;
            encounter.Date = request.Date;

            await DataStore.Db.SaveChangesAsync();

            return Ok(encounter);
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var encounter = await DataStore.Db.Encounters.FindAsync(id);
            if (encounter is null || encounter.PatientId != patientId)
                return NotFound(new { message = "Encounter not found" });

            // Remove only marks the entity deleted; the row goes when SaveChangesAsync runs. A
            // successful delete answers 204 with no body.
            DataStore.Db.Encounters.Remove(encounter);
            await DataStore.Db.SaveChangesAsync();

            return NoContent();
        }
    }
}
