namespace Melrarex.Application.DTO.Client;

/// <summary>
/// Licence fields are filled only when the client is read by id.
/// </summary>
public class ClientResponse
{
    public int Id { get; set; }
    public string Cnpj { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string SchemaName { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Cep { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressNeighborhood { get; set; }
    public bool IsActive { get; set; }
    public int? CurrentLicenseId { get; set; }
    public int? MemberLimit { get; set; }
    public bool? IsLicenseActive { get; set; }
}
