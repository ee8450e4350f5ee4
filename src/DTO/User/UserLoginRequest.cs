/*
 * Carries the Cpf and password a user supplies to log in, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.User;

public class UserLoginRequest
{
    [Required] public string Cpf { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
}
