using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Admin;

/// <summary>
/// E-mail and password are required; the e-mail is stored lower-cased.
/// </summary>
public class AdminCreateRequest
{
    public string Name { get; set; } = null!;
    [Required] public string Email { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
}
