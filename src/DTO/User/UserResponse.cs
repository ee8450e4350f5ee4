namespace Melrarex.Application.DTO.User;

/// <summary>
/// ProfileAccess is the access profile's name.
/// </summary>
public class UserResponse
{
    public int Id { get; set; }
    public string Cpf { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string ProfileAccess { get; set; } = null!;
    public bool IsActive { get; set; }
}
