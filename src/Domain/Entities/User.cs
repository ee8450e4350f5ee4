using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Staff user of a client, stored in the client's schema.
/// </summary>
public class User
{
    public int Id { get; set; }
    public int IdClient { get; set; }
    public string Cpf { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string Password { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public ProfileAccessType ProfileAccess { get; set; }
    public bool Status { get; set; }
    public bool IsDeleted { get; set; }
}
