/*
 * Carries the Cnpj and password a client supplies to log in, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Client;

public class ClientLoginRequest
{
    [Required] public string Cnpj { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
}
