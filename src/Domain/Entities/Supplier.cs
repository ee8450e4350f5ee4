namespace Melrarex.Domain.Entities;

/// <summary>
/// Supplier paid by expense transactions, identified by CNPJ or CPF digits.
/// </summary>
public class Supplier
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public string CnpjOrCpf { get; set; } = null!;
    public string Description { get; set; } = null!;
    public string? Phone { get; set; }
    public string? AccountNumber { get; set; }
    public string? Agency { get; set; }
    public string? Bank { get; set; }
    public bool Status { get; set; }
    public bool IsDeleted { get; set; }
}
