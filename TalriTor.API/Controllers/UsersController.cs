/*
 * Handles user accounts over the EF Core context: listing them, fetching one by numeric id and
 * registering new ones. Registration normalizes username and email, rejects duplicates with 409,
 * hashes the password with ASP.NET Core Identity's PasswordHasher and saves the user. Every
 * response goes through ToDto, which copies only profile fields.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class UsersController : ControllerBase
{
    private readonly ApplicationDbContext _db;
    private readonly PasswordHasher<User> _passwordHasher = new();

    public UsersController(ApplicationDbContext db) => _db = db;

    // GET /api/users
    // Returns all users — password hashes are never included in the response.
    [HttpGet]
    public async Task<IActionResult> GetAll()
    {
        // AsNoTracking suits these read-only queries, since the entities are only mapped to DTOs
        // and never saved.
        var users = await _db.User
            .AsNoTracking()
            .OrderByDescending(u => u.CreatedDate)
            .Select(u => ToDto(u))
            .ToListAsync();

        return Ok(users);
    }

    // GET /api/users/{id}
    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(int id)
    {
        // The {id:int} constraint keeps non-numeric segments from reaching this action. A numeric
        // id with no matching row yields 404 with an error message.
        var user = await _db.User.AsNoTracking().FirstOrDefaultAsync(u => u.Id == id);

        if (user == null)
            return NotFound(new { error = $"User {id} was not found." });

        return Ok(ToDto(user));
    }

    // POST /api/users/register
    [HttpPost("register")]
    public async Task<IActionResult> Register([FromBody] RegisterUserRequestDto request)
    {
        // Trimming and lowercasing happen before both the duplicate checks and storage. This makes
        // " Bob " and "bob" the same username, so case or spacing cannot create a second account.
        var normalizedEmail    = request.Email.Trim().ToLowerInvariant();
        var normalizedUsername = request.Username.Trim().ToLowerInvariant();

        // Guard against duplicate usernames
        if (await _db.User.AnyAsync(u => u.Username == normalizedUsername))
        {
            // The message echoes the raw input, not the normalized form that was compared.
            return Conflict(new { error = $"Username '{request.Username}' is already taken." });
        }

        // Guard against duplicate email addresses
        if (await _db.User.AnyAsync(u => u.Email == normalizedEmail))
        {
            return Conflict(new { error = $"A user with email '{request.Email}' is already registered." });
        }

        var user = new User
        {
            FirstName    = request.FirstName.Trim(),
            LastName     = request.LastName.Trim(),
            Username     = normalizedUsername,
            MobileNumber = request.MobileNumber.Trim(),
            Email        = normalizedEmail,
            Gender       = request.Gender,
            IsActive     = request.IsActive
        };

        // The user is built first because HashPassword takes the user instance along with the
        // plain password. Only the resulting hash is stored.
        user.PasswordHash = _passwordHasher.HashPassword(user, request.Password);

        _db.User.Add(user);
        await _db.SaveChangesAsync();

        // user.Id is read after SaveChangesAsync, so the 201 Location header points at the saved
        // record through GetById.
        return CreatedAtAction(nameof(GetById), new { id = user.Id }, ToDto(user));
    }

    // ---- Private helpers ----

    private static UserResponseDto ToDto(User u) => new()
    {
        Id           = u.Id,
        FirstName    = u.FirstName,
        LastName     = u.LastName,
        Username     = u.Username,
        MobileNumber = u.MobileNumber,
        Email        = u.Email,
        Gender       = u.Gender,
        IsActive     = u.IsActive,
        CreatedDate  = u.CreatedDate
    };
}
