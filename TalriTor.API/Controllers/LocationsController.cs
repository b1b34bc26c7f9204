/*
 * Provides create, read, update and delete actions for locations, each handing straight to the
 * static LocationService and turning a null or false result into 404.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers;

/// <summary>
/// With ApiController, the LocationDto parameters of Create and Update are bound from the request
/// body without FromBody, and an invalid model is answered with 400 before the action runs.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class LocationsController : ControllerBase
{
    /// <summary>
    /// Get all locations
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetAll()
    {
        var locations = await LocationService.GetAllLocationsAsync();
        return Ok(locations);
    }

    /// <summary>
    /// Get a location by ID
    /// </summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> Get(string id)
    {
        var location = await LocationService.GetLocationByIdAsync(id);
        if (location == null) return NotFound();
        return Ok(location);
    }

    /// <summary>
    /// Create a new location
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Create(LocationDto dto)
    {
        var location = await LocationService.CreateLocationAsync(dto);
        // The 201 response carries a Location header built from the new location's Id, routed
        // through Get.
        return CreatedAtAction(nameof(Get), new { id = location.Id }, location);
    }

    /// <summary>
    /// Update an existing location
    /// </summary>
    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, LocationDto dto)
    {
        var location = await LocationService.UpdateLocationAsync(id, dto);
        if (location == null) return NotFound();
        return Ok(location);
    }

    /// <summary>
    /// Delete a location
    /// </summary>
    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var success = await LocationService.DeleteLocationAsync(id);
        // A false result, for example an unknown id, becomes 404; success returns 204 with no
        // content.
        if (!success) return NotFound();
        return NoContent();
    }
}
