namespace Melrarex.Domain.Enums;

/// <summary>
/// Kind of entity an audit event is about.
/// </summary>
public enum EventEntityType
{
    BankAccount,
    Transaction
}
