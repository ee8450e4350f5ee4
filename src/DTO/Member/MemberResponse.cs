namespace Melrarex.Application.DTO.Member;

/// <summary>
/// CreationTime is filled only when the member is read by id.
/// </summary>
public class MemberResponse
{
    public int Id { get; set; }
    public string Cpf { get; set; } = null!;
    public string Name { get; set; } = null!;
    public DateTime CreationTime { get; set; }
    public bool IsActive { get; set; }
}
