namespace Melrarex.Application.DTO.Client;

/// <summary>
/// Admin update of a client; unlike the client's own update it may change the CNPJ.
/// </summary>
public class ClientUpdateByAdminRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Cnpj { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Cep { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressNeighborhood { get; set; }
}
