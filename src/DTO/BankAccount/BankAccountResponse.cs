/*
 * Holds a bank account as returned to callers, with its id, identifying details, type, current
 * balance and a boolean status flag.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.BankAccount;

public class BankAccountResponse
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public string? AccountNumber { get; set; }
    public string? Agency { get; set; }
    public string? Bank { get; set; }
    public AccountType Type { get; set; }
    public decimal Balance { get; set; }
    public bool Status { get; set; }
}
