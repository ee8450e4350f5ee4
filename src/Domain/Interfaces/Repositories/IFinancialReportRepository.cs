using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Dashboard sums over the current tenant's transactions that are not soft-deleted.
/// </summary>
public interface IFinancialReportRepository
{
    Task<decimal> GetTotalActiveBalanceAsync();
    Task<List<MonthlySumResult>> GetMonthlySumsAsync(int month, int year);
    Task<List<AnnualFlowResult>> GetAnnualFlowAsync(int year);
    Task<List<CategoryExpenseResult>> GetExpensesByCategoryAsync(int month, int year);
}

/// <summary>
/// Total of one transaction type in a month.
/// </summary>
public class MonthlySumResult
{
    public TransactionType Type { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>
/// Total of one transaction type in one month (1 to 12) of a year.
/// </summary>
public class AnnualFlowResult
{
    public int Month { get; set; }
    public TransactionType Type { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>
/// Expense total of one category in a month.
/// </summary>
public class CategoryExpenseResult
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}
