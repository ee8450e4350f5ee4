using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.User;

/// <summary>
/// The client's update of a user; it may change the access profile but not the password.
/// </summary>
public class UserUpdateByClientRequest
{
    public int Id { get; set; }
    public string? Cpf { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public ProfileAccessType? ProfileAccess { get; set; }
}
