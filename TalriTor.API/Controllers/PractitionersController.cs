/*
 * Serves create, read, update and delete for practitioners under api/practitioners, delegating all
 * storage to static MockDataStore methods, plus one action that pulls practitioners from Medplum.
 * The two read actions project each practitioner into the same anonymous shape, while Create and
 * Update copy the same DTO fields onto the model. Update and Delete first load the record and
 * answer 404 before any write is attempted.
 */
using System.Threading.Tasks;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PractitionersController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            var practitioners = await MockDataStore.GetAllPractitionersAsync();
            // The field list is explicit, so a property added to Practitioner is not returned
            // until it is added here and in Get; only id and mfaEnabled get explicit names, the
            // rest keep their property names.
            return Ok(practitioners.Select(p => new
            {
                id = p.Id,
                p.FirstName,
                p.LastName,
                p.License,
                p.Qualifications,
                p.LicenseValid,
                p.LicenseExpiry,
                p.Status,
                p.Role,
                p.Department,
                p.Email,
                p.Phone,
                p.MedplumId,
                p.AssignedPatients,
                mfaEnabled = p.MfaEnabled,
                p.PreferredChannel,
                p.LastLogin,
                p.NotifyDrPerforms,
                p.NotifyCriticalLab,
                p.NotifyCdsAlert,
                p.NotifyPatientFollowup
            }));
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(string id)
        {
            var practitioner = await MockDataStore.GetPractitionerByIdAsync(id);
            // A missing practitioner yields 404 with no body.
            if (practitioner == null)
                return NotFound();
            // Keep this shape in step with GetAll so both endpoints return identical objects.
            return Ok(new
            {
                id = practitioner.Id,
                practitioner.FirstName,
                practitioner.LastName,
                practitioner.License,
                practitioner.Qualifications,
                practitioner.LicenseValid,
                practitioner.LicenseExpiry,
                practitioner.Status,
                practitioner.Role,
                practitioner.Department,
                practitioner.Email,
                practitioner.Phone,
                practitioner.MedplumId,
                practitioner.AssignedPatients,
                mfaEnabled = practitioner.MfaEnabled,
                practitioner.PreferredChannel,
                practitioner.LastLogin,
                practitioner.NotifyDrPerforms,
                practitioner.NotifyCriticalLab,
                practitioner.NotifyCdsAlert,
                practitioner.NotifyPatientFollowup
            });
        }

        [HttpPost]
        public async Task<IActionResult> Create(PractitionerDto dto)
        {
            // LastLogin is not among the copied fields, so a new practitioner gets the model's
            // default for it.
            var practitioner = new Practitioner
            {
                Id = dto.Id ?? Guid.NewGuid().ToString(),
                FirstName = dto.FirstName,
                LastName = dto.LastName,
                License = dto.License,
                Qualifications = dto.Qualifications ?? new List<string>(),
                LicenseValid = dto.LicenseValid,
                LicenseExpiry = dto.LicenseExpiry,
                Status = dto.Status,
                Role = dto.Role,
                Department = dto.Department,
                Email = dto.Email,
                Phone = dto.Phone,
                MedplumId = dto.MedplumId,
                AssignedPatients = dto.AssignedPatients,
                MfaEnabled = dto.MfaEnabled,
                PreferredChannel = dto.PreferredChannel,
                NotifyDrPerforms = dto.NotifyDrPerforms,
                NotifyCriticalLab = dto.NotifyCriticalLab,
                NotifyCdsAlert = dto.NotifyCdsAlert,
                NotifyPatientFollowup = dto.NotifyPatientFollowup
            };

            var created = await MockDataStore.CreatePractitionerAsync(practitioner);
            // The Location header points at Get with the stored Id, and the body carries only that
            // Id.
            return CreatedAtAction(nameof(Get), new { id = created.Id }, new { id = created.Id });
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(string id, PractitionerDto dto)
        {
            // The route id selects the record; any Id in the DTO is ignored, so the body cannot
            // move a practitioner to another key.
            var existing = await MockDataStore.GetPractitionerByIdAsync(id);
            if (existing == null)
                return NotFound();

            // Every mapped field is overwritten, including with nulls the DTO sends, so callers
            // must send the full record; LastLogin is left as stored.
            existing.FirstName = dto.FirstName;
            existing.LastName = dto.LastName;
            existing.License = dto.License;
            existing.Qualifications = dto.Qualifications ?? new List<string>();
            existing.LicenseValid = dto.LicenseValid;
            existing.LicenseExpiry = dto.LicenseExpiry;
            existing.Status = dto.Status;
            existing.Role = dto.Role;
            existing.Department = dto.Department;
            existing.Email = dto.Email;
            existing.Phone = dto.Phone;
            existing.MedplumId = dto.MedplumId;
            existing.AssignedPatients = dto.AssignedPatients;
            existing.MfaEnabled = dto.MfaEnabled;
            existing.PreferredChannel = dto.PreferredChannel;
            existing.NotifyDrPerforms = dto.NotifyDrPerforms;
            existing.NotifyCriticalLab = dto.NotifyCriticalLab;
            existing.NotifyCdsAlert = dto.NotifyCdsAlert;
            existing.NotifyPatientFollowup = dto.NotifyPatientFollowup;

            // The loaded object has already been changed in place before it is handed back to the
            // store.
            await MockDataStore.UpdatePractitionerAsync(existing);
            return NoContent();
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(string id)
        {
            // The existence check gives 404 for an unknown id instead of depending on what the
            // delete call returns.
            var existing = await MockDataStore.GetPractitionerByIdAsync(id);
            if (existing == null)
                return NotFound();
            await MockDataStore.DeletePractitionerAsync(id);
            return NoContent();
        }

        [HttpPost("sync/pull-from-medplum")]
        public async Task<IActionResult> PullFromMedplum()
        {
            // Any exception thrown during the Medplum pull becomes a 400 whose body holds only the
            // exception message.
            try
            {
                var result = await MedplumSyncService.PullPractitionersFromMedplumAsync();
                return Ok(result);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
    }
}
