/*
 * Carries the input for creating a bank account: a required name and account type, optional bank
 * details and an optional initial balance.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.BankAccount;

public class BankAccountCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? AccountNumber { get; set; }

    public string? Agency { get; set; }

    public string? Bank { get; set; }

    [Required]
    public AccountType Type { get; set; }

    public decimal? InitialBalance { get; set; }
}
