using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.User;

/// <summary>
/// The user is created in the caller's tenant schema.
/// </summary>
public class UserCreateRequest
{
    [Required] public string Cpf { get; set; } = null!;
    [Required] public string Name { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public ProfileAccessType ProfileAccess { get; set; }
}
