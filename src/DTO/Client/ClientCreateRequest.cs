using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Client;

/// <summary>
/// SchemaName names the client's own database schema; it is stored lower-cased.
/// </summary>
public class ClientCreateRequest
{
    [Required] public string Cnpj { get; set; } = null!;
    [Required] public string Name { get; set; } = null!;
    [Required] public string SchemaName { get; set; } = null!;
    [Required] public string Password { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Cep { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressNeighborhood { get; set; }
}
