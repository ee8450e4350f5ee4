namespace Melrarex.Domain.Entities;

/// <summary>
/// Platform administrator, stored in the public schema.
/// </summary>
public class Admin
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public string Email { get; set; } = null!;
    public string Password { get; set; } = null!;
    public bool Status { get; set; }
    public bool IsDeleted { get; set; }
}
