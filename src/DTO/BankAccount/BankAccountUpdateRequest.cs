/*
 * Carries optional new values for a bank account's name and bank details.
 */
namespace Melrarex.Application.DTO.BankAccount;

public class BankAccountUpdateRequest
{
    public string? Name { get; set; }
    public string? AccountNumber { get; set; }
    public string? Agency { get; set; }
    public string? Bank { get; set; }
}
