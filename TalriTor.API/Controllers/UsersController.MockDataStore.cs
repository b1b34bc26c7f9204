/*
 * Lists, reads and registers application users under api/users through MockDataStore. Only the two
 * read actions carry Authorize; Register has none.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UsersController : ControllerBase
    {
        [HttpGet]
        [Authorize]
        public async Task<IActionResult> GetAll()
        {
            var users = await MockDataStore.GetAllAppUsersAsync();
            return Ok(users);
        }

        [HttpGet("{id:int}")]
        [Authorize]
        public async Task<IActionResult> GetById(int id)
        {
            var user = await MockDataStore.GetAppUserByIdAsync(id);
            if (user == null)
                return NotFound();
            return Ok(user);
        }

        [HttpPost("register")]
        public async Task<IActionResult> Register([FromBody] RegisterUserRequestDto request)
        {
            var created = await MockDataStore.CreateAppUserAsync(request);
            // version is not part of GetById's template, so link generation appends it to the
            // Location URL as a query string, ?version=1.0.
            return CreatedAtAction(nameof(GetById), new { id = created.Id, version = "1.0" }, created);
        }
    }
}
