namespace Melrarex.Domain.Enums;

/// <summary>
/// Kind of account; checking and savings accounts carry bank details.
/// </summary>
public enum AccountType
{
    CheckingAccount,
    SavingsAccount,
    Cash
}
