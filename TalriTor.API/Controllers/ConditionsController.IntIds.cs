/*
 * Handles create, read, update and delete of condition records that belong to one patient, under
 * api/patients/{patientId}/Conditions, and every action requires an authenticated user. Each
 * action first runs PatientExists on the route's patient id and only then touches
 * DataStore.Db.Conditions. Actions on a single record load it by integer key and reject it if its
 * PatientId differs from the route. Writes are committed by SaveChangesAsync before the response
 * is built.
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
    public partial class ConditionsController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetAll(string patientId)
        {
            // This check runs before any query, so an unknown patient always gets "Patient not
            // found". A known patient with no conditions gets 200 with an empty array.
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var conditions = await DataStore.Db.Conditions
                .Where(c => c.PatientId == patientId)
                .ToListAsync();

            return Ok(conditions);
        }

        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetById(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var condition = await DataStore.Db.Conditions.FindAsync(id);
            // FindAsync matches on the primary key alone, so this PatientId comparison is what
            // stops a condition of patient A being read through patient B's URL. A mismatch is
            // answered exactly like a missing row.
            if (condition is null || condition.PatientId != patientId)
                return NotFound(new { message = "Condition not found" });

            return Ok(condition);
        }

        [HttpPost]
        public async Task<IActionResult> Create(string patientId, [FromBody] ConditionRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var condition = new Condition
            {
                PatientId = patientId,
                Code = request.Code,
                Display = request.Display,
                Category = request.Category,
                Severity = request.Severity,
                ClinicalStatus = request.ClinicalStatus,
                OnsetDateTime = request.OnsetDateTime
            };

            DataStore.Db.Conditions.Add(condition);
            await DataStore.Db.SaveChangesAsync();

            // The Id is read only after SaveChangesAsync, once the store-generated key has been
            // written back. For patient "p1" and new key 7, the 201 response's Location points at
            // GetById: api/patients/p1/Conditions/7.
            return CreatedAtAction(nameof(GetById), new { patientId, id = condition.Id }, condition);
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(string patientId, int id, [FromBody] ConditionRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var condition = await DataStore.Db.Conditions.FindAsync(id);
            if (condition is null || condition.PatientId != patientId)
                return NotFound(new { message = "Condition not found" });

            // The entity returned by FindAsync is tracked, so these assignments alone are what
            // SaveChangesAsync writes. Every field is replaced from the request, so a field the
            // client omits does not keep its stored value.
            condition.Code = request.Code;
            condition.Display = request.Display;
            condition.Category = request.Category;
            condition.Severity = request.Severity;
            condition.ClinicalStatus = request.ClinicalStatus;
            condition.OnsetDateTime = request.OnsetDateTime;

            await DataStore.Db.SaveChangesAsync();

            return Ok(condition);
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var condition = await DataStore.Db.Conditions.FindAsync(id);
            if (condition is null || condition.PatientId != patientId)
                return NotFound(new { message = "Condition not found" });

            DataStore.Db.Conditions.Remove(condition);
            await DataStore.Db.SaveChangesAsync();

            return NoContent();
        }
    }
}
