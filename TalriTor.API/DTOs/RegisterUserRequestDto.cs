/*
 * Validates a new-user registration. Names, username, mobile number and email are required and
 * length-capped, and the email must look like an address. The password needs at least six
 * characters, and gender must be one of four lowercase values.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.DTOs;

public class RegisterUserRequestDto
{
    [Required, MaxLength(100)]
    public string FirstName { get; set; } = null!;

    [Required, MaxLength(100)]
    public string LastName { get; set; } = null!;

    [Required, MaxLength(50)]
    public string Username { get; set; } = null!;

    [Required, MaxLength(20)]
    public string MobileNumber { get; set; } = null!;

    [Required, EmailAddress, MaxLength(200)]
    public string Email { get; set; } = null!;

    [Required, MinLength(6)]
    public string Password { get; set; } = null!;

    [Required, RegularExpression("^(male|female|other|unknown)$")]
    public string Gender { get; set; } = null!;

    /// <summary>
    /// An omitted field leaves the account active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
