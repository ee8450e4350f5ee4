namespace Melrarex.Application.DTO.User;

/// <summary>
/// Null fields keep their stored values; a blank password keeps the stored hash.
/// </summary>
public class UserUpdateRequest
{
    public int Id { get; set; }
    public string? Cpf { get; set; }
    public string? Name { get; set; }
    public string? Password { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
}
