using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Admin;

/// <summary>
/// Admin login uses the e-mail address.
/// </summary>
public class AdminLoginRequest
{
    [Required] public string Email { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
}
