using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Bank or cash account whose balance follows its transactions.
/// </summary>
public class BankAccount
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public AccountType Type { get; set; }
    public string AccountNumber { get; set; } = string.Empty;
    public string Agency { get; set; } = string.Empty;
    public string Bank { get; set; } = string.Empty;
    public decimal Balance { get; set; }
    public bool Status { get; set; }
    public bool IsDeleted { get; set; }
}
