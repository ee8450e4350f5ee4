namespace Melrarex.Domain.Enums;

/// <summary>
/// Kind of tenant audit event.
/// </summary>
public enum ClientEventType
{
    BankAccountCreated,
    BankAccountUpdated,
    BankAccountDeleted,
    BankAccountRestored,
    BankAccountPermanentDeleted,
    TransactionCreated,
    TransactionUpdated,
    TransactionDeleted,
    TransactionRestored,
    TransactionPermanentlyDeleted
}
