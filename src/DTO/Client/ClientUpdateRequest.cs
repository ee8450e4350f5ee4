namespace Melrarex.Application.DTO.Client;

/// <summary>
/// Client self-update; null fields keep their stored values.
/// </summary>
public class ClientUpdateRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Password { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Cep { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressNeighborhood { get; set; }
}
