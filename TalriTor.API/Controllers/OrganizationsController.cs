/*
 * Exposes HTTP endpoints for creating, reading, updating and deleting organization records stored
 * through the database context, plus an import from Medplum. Lookups use the entity's Id, while
 * Create also fills OrganizationId with a fresh GUID string. The sync endpoint adds only
 * organizations whose MedplumId is not already stored, then saves them in one call.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class OrganizationsController : ControllerBase
    {
        private readonly ApplicationDbContext _context;
        private readonly IMedplumFhirService _medplumFhirService;

        public OrganizationsController(ApplicationDbContext context, IMedplumFhirService medplumFhirService)
        {
            _context = context;
            _medplumFhirService = medplumFhirService;
        }

        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            var orgs = await _context.Organization.ToListAsync();
            return Ok(orgs);
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(string id)
        {
            var org = await _context.Organization.FirstOrDefaultAsync(x => x.Id == id);
            if (org == null) return NotFound();
            return Ok(org);
        }

        [HttpPost]
        public async Task<IActionResult> Create(OrganizationDto dto)
        {
            // OrganizationId gets a new GUID string on every create. It is separate from the Id
            // that Get, Update and Delete search on.
            var org = new Organization
            {
                OrganizationId = Guid.NewGuid().ToString(),
                Name = dto.Name,
                Alias = dto.Alias,
                Identifier = dto.Identifier,
                Line = dto.Line,
                City = dto.City,
                State = dto.State,
                PostalCode = dto.PostalCode,
                System = dto.System,
                Use = dto.Use,
                Value = dto.Value,
                LocationId = dto.LocationId
            };

            _context.Organization.Add(org);
            await _context.SaveChangesAsync();

            // Returns 200 with the saved entity, not a 201 Created response.
            return Ok(org);
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(string id, OrganizationDto dto)
        {
            var org = await _context.Organization.FirstOrDefaultAsync(x => x.Id == id);

            if (org == null)
                return NotFound();

            // Update properties
            org.Name = dto.Name;
            org.Alias = dto.Alias;
            org.Identifier = dto.Identifier;
            org.Line = dto.Line;
            org.City = dto.City;
            org.State = dto.State;
            org.PostalCode = dto.PostalCode;
            org.System = dto.System;
            org.Use = dto.Use;
            org.Value = dto.Value;
            org.LocationId = dto.LocationId;

            // The entity was loaded with tracking, so saving writes these property changes.
            await _context.SaveChangesAsync();

            return Ok(org);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(string id)
        {
            var org = await _context.Organization.FirstOrDefaultAsync(x => x.Id == id);
            if (org == null) return NotFound();

            _context.Organization.Remove(org);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        [HttpPost("sync-from-medplum")]
        public async Task<IActionResult> SyncFromMedplum()
        {
            var organizations = await _medplumFhirService.PullAllOrganizationsFromMedplumAsync();
            var imported = 0;
            foreach (var organization in organizations)
            {
                // Organizations whose MedplumId already exists in the table are skipped, and
                // imported counts only the ones queued for insert.
                if (await _context.Organization.AnyAsync(x => x.MedplumId == organization.MedplumId)) continue;
                _context.Organization.Add(organization);
                imported++;
            }
            // All queued organizations are saved in one call after the loop finishes.
            await _context.SaveChangesAsync();
            return Ok(new { imported });
        }
    }
}
