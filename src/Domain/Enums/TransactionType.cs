namespace Melrarex.Domain.Enums;

/// <summary>
/// Income or expense.
/// </summary>
public enum TransactionType
{
    Income,
    Expense
}
