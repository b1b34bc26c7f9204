/*
 * Manages medication records nested under a patient at api/patients/{patientId}/Medications, for
 * authenticated users only. Each request flows through PatientExists, then through
 * DataStore.Db.Medications, and mutations are committed with SaveChangesAsync. Single-record
 * actions use an integer key and accept a record only when its PatientId matches the route. Create
 * and Update copy the same eleven request fields, so the two stay aligned when a field is added.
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
    public partial class MedicationsController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetAll(string patientId)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // The Where clause is translated into the database query, so only this patient's rows
            // are fetched. ToListAsync then materialises them for serialisation.
            var medications = await DataStore.Db.Medications
                .Where(m => m.PatientId == patientId)
                .ToListAsync();

            return Ok(medications);
        }

        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetById(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // FindAsync first checks entities already tracked by the context and queries the
            // database only when none matches. It returns null for an unknown key, which leads to
            // the 404 below.
            var medication = await DataStore.Db.Medications.FindAsync(id);
            if (medication is null || medication.PatientId != patientId)
                return NotFound(new { message = "Medication not found" });

            return Ok(medication);
        }

        [HttpPost]
        public async Task<IActionResult> Create(string patientId, [FromBody] MedicationRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            // Twelve properties are set here: the route's PatientId plus eleven copied from the
            // body. Nothing is derived or validated in this method, so DoseAmount, StartDate and
            // EndDate are stored exactly as sent.
            var medication = new Medication
            {
                PatientId = patientId,
                Name = request.Name,
                Code = request.Code,
                DoseAmount = request.DoseAmount,
                DoseUnit = request.DoseUnit,
                Route = request.Route,
                Frequency = request.Frequency,
                Status = request.Status,
                StartDate = request.StartDate,
                EndDate = request.EndDate,
                Requester = request.Requester,
                Reason = request.Reason
            };

            DataStore.Db.Medications.Add(medication);
            await DataStore.Db.SaveChangesAsync();

            return CreatedAtAction(nameof(GetById), new { patientId, id = medication.Id }, medication);
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(string patientId, int id, [FromBody] MedicationRequestDto request)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var medication = await DataStore.Db.Medications.FindAsync(id);
            if (medication is null || medication.PatientId != patientId)
                return NotFound(new { message = "Medication not found" });

            // These eleven assignments mirror the object built in Create. A field that exists in
            // MedicationRequestDto but is missing from either list would be silently ignored by
            // one endpoint.
            medication.Name = request.Name;
            medication.Code = request.Code;
            medication.DoseAmount = request.DoseAmount;
            medication.DoseUnit = request.DoseUnit;
            medication.Route = request.Route;
            medication.Frequency = request.Frequency;
            medication.Status = request.Status;
            medication.StartDate = request.StartDate;
            medication.EndDate = request.EndDate;
            medication.Requester = request.Requester;
            medication.Reason = request.Reason;

            // Change tracking compares these values with what was loaded, so only properties that
            // actually changed are sent in the update. The response body is the modified entity.
            await DataStore.Db.SaveChangesAsync();

            return Ok(medication);
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(string patientId, int id)
        {
            if (!await PatientExists(patientId))
                return NotFound(new { message = "Patient not found" });

            var medication = await DataStore.Db.Medications.FindAsync(id);
            if (medication is null || medication.PatientId != patientId)
                return NotFound(new { message = "Medication not found" });

            // The ownership check above guarantees that only a medication of the route's patient
            // can be removed. After the save the response is 204 No Content.
            DataStore.Db.Medications.Remove(medication);
            await DataStore.Db.SaveChangesAsync();

            return NoContent();
        }
    }
}
