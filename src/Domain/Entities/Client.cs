/*
 * Describes a client organisation stored in the public Clients table, with an optional link to the
 * licence it currently holds.
 */
namespace Melrarex.Domain.Entities;

/// <summary>
/// Client organisation; its own tables live in the schema named by SchemaName.
/// </summary>
public class Client
{
    public int Id { get; set; }
    public string Cnpj { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string SchemaName { get; set; } = null!;
    public string Password { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Cep { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressNeighborhood { get; set; }
    public bool Status { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Foreign key of CurrentLicense; AppDbContext sets it to null when that licence row is
    /// deleted.
    /// </summary>
    public int? CurrentLicenseId { get; set; }
    public License? CurrentLicense { get; set; }
}
