namespace Melrarex.Application.DTO;

/// <summary>
/// Blank fields keep their stored values.
/// </summary>
public class AdminUpdateRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Password { get; set; }
}
