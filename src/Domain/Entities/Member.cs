namespace Melrarex.Domain.Entities;

/// <summary>
/// Member of a client organisation, stored in the client's schema.
/// </summary>
public class Member
{
    public int Id { get; set; }
    public int IdClient { get; set; }
    public string Cpf { get; set; } = null!;
    public string Name { get; set; } = null!;
    public bool Status { get; set; }
    public DateTime? CreationTime { get; set; }
    public bool IsDeleted { get; set; }
}
