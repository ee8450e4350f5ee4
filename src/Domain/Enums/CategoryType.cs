namespace Melrarex.Domain.Enums;

/// <summary>
/// Whether a category tree holds incomes or expenses.
/// </summary>
public enum CategoryType
{
    Income,
    Expense
}
