namespace Melrarex.Application.DTO.Admin;

/// <summary>
/// Schema is empty for admins, who work on the public schema.
/// </summary>
public class AdminLoginResponse
{
    public string Token { get; set; } = null!;
    public string Id { get; set; } = null!;
    public string Email { get; set; } = null!;
    public string RoleType { get; set; } = null!;
    public string Schema { get; set; } = null!;
}
