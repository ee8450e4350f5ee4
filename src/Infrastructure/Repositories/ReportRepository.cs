/*
 * Builds report and dashboard totals as grouped sums that run in the database. Two filters,
 * Between and InYear, pick transactions by effective date and drop soft-deleted rows, and every
 * transaction query starts from one of them before grouping. The six range reports share
 * SumByAsync and differ only in transaction subtype and label, while the yearly and monthly
 * methods write their own GroupBy. One instance can serve both report interfaces, since the class
 * implements both.
 */
using System.Linq.Expressions;
using Melrarex.Application.DTOs.Reports;
using Melrarex.Application.Interfaces.Repositories;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Report and dashboard sums over the transactions not soft-deleted, each dated by its PaymentDate
/// or, where that is empty, its CreatedAt.
/// </summary>
public class ReportRepository : IReportRepository, IFinancialReportRepository
{
    private readonly AppDbContext _context;

    public ReportRepository(AppDbContext context)
    {
        _context = context;
    }

    public Task<IEnumerable<ReportGroupResult>> GetIncomesByCategoryAsync(DateTime startDate, DateTime endDate)
    {
        // The ! only quiets the nullable warning; the query reaches Category's name through a
        // join.
        return SumByAsync(Between<IncomeTransaction>(startDate, endDate), t => t.Category!.Name);
    }

    public Task<IEnumerable<ReportGroupResult>> GetIncomesByPaymentMethodAsync(DateTime startDate, DateTime endDate)
    {
        // Groups by the enum's text form, so each label carries the payment method's member name
        // rather than its number.
        return SumByAsync(Between<IncomeTransaction>(startDate, endDate), t => t.PaymentMethod.ToString());
    }

    public Task<IEnumerable<ReportGroupResult>> GetExpensesByCategoryAsync(DateTime startDate, DateTime endDate)
    {
        return SumByAsync(Between<ExpenseTransaction>(startDate, endDate), t => t.Category!.Name);
    }

    public Task<IEnumerable<ReportGroupResult>> GetExpensesByPaymentMethodAsync(DateTime startDate, DateTime endDate)
    {
        return SumByAsync(Between<ExpenseTransaction>(startDate, endDate), t => t.PaymentMethod.ToString());
    }

    public Task<IEnumerable<ReportGroupResult>> GetExpensesByAccountAsync(DateTime startDate, DateTime endDate)
    {
        return SumByAsync(Between<ExpenseTransaction>(startDate, endDate), t => t.Account!.Name);
    }

    public Task<IEnumerable<ReportGroupResult>> GetExpensesBySupplierAsync(DateTime startDate, DateTime endDate)
    {
        return SumByAsync(Between<ExpenseTransaction>(startDate, endDate), t => t.Supplier!.Name);
    }

    public async Task<IEnumerable<CashFlowRawResult>> GetAnnualCashFlowAsync(int year)
    {
        // Both totals come from one grouping: each row adds its Amount to one side and 0 to the
        // other, so a month with 100 of income and 40 of expense gives 100 and 40. Months with no
        // transactions are left out, not zeroed, so a year with data only in March and July yields
        // two rows.
        return await InYear<Transaction>(year)
            .GroupBy(t => (t.PaymentDate ?? t.CreatedAt).Month)
            .Select(g => new CashFlowRawResult
            {
                Month = g.Key,
                TotalIncome = g.Sum(t => t.Type == TransactionType.Income ? t.Amount : 0),
                TotalExpense = g.Sum(t => t.Type == TransactionType.Expense ? t.Amount : 0)
            }).ToListAsync();
    }

    public async Task<IEnumerable<CategoryMonthlyQueryResult>> GetAnnualCashFlowByCategoryAsync(int year)
    {
        // Groups by category, type and month together, so a category with both incomes and
        // expenses in May yields two rows for May. Type is cast to int for the result.
        return await InYear<Transaction>(year)
            .GroupBy(t => new { t.CategoryId, t.Category!.Name, t.Type, (t.PaymentDate ?? t.CreatedAt).Month })
            .Select(g => new CategoryMonthlyQueryResult
            {
                CategoryId = g.Key.CategoryId,
                CategoryName = g.Key.Name,
                TransactionType = (int)g.Key.Type,
                Month = g.Key.Month,
                TotalAmount = g.Sum(t => t.Amount)
            }).ToListAsync();
    }

    /// <summary>
    /// Sum of the balances of the accounts with Status true and not soft-deleted.
    /// </summary>
    public async Task<decimal> GetTotalActiveBalanceAsync()
    {
        // Reads the stored account balances rather than transactions, so no date filter applies.
        return await _context.Set<BankAccount>().Where(b => b.Status && !b.IsDeleted).SumAsync(b => b.Balance);
    }

    public async Task<List<MonthlySumResult>> GetMonthlySumsAsync(int month, int year)
    {
        // Filters on both the year and the month of the effective date. At most one row comes back
        // per transaction type, and a type with no transactions that month is absent.
        return await InYear<Transaction>(year).Where(t => (t.PaymentDate ?? t.CreatedAt).Month == month)
            .GroupBy(t => t.Type)
            .Select(g => new MonthlySumResult { Type = g.Key, Amount = g.Sum(t => t.Amount) })
            .ToListAsync();
    }

    public async Task<List<AnnualFlowResult>> GetAnnualFlowAsync(int year)
    {
        // Returns one row per month and type pair that has data, so a year with both types in
        // every month gives 24 rows.
        return await InYear<Transaction>(year)
            .GroupBy(t => new { (t.PaymentDate ?? t.CreatedAt).Month, t.Type })
            .Select(g => new AnnualFlowResult { Month = g.Key.Month, Type = g.Key.Type, Amount = g.Sum(t => t.Amount) })
            .ToListAsync();
    }

    public async Task<List<CategoryExpenseResult>> GetExpensesByCategoryAsync(int month, int year)
    {
        // Covers expenses only, for one month. The key pairs CategoryId with the name, so two
        // categories that share a name stay in separate rows.
        return await InYear<ExpenseTransaction>(year).Where(t => (t.PaymentDate ?? t.CreatedAt).Month == month)
            .GroupBy(t => new { t.CategoryId, t.Category!.Name })
            .Select(g => new CategoryExpenseResult { CategoryId = g.Key.CategoryId, CategoryName = g.Key.Name, Amount = g.Sum(t => t.Amount) })
            .ToListAsync();
    }

    private IQueryable<T> Between<T>(DateTime startDate, DateTime endDate) where T : Transaction
    {
        // Both ends are inclusive and compared against the full timestamp. An endDate at midnight
        // therefore leaves out everything later on that same day.
        return _context.Set<T>().Where(t => !t.IsDeleted && (t.PaymentDate ?? t.CreatedAt) >= startDate && (t.PaymentDate ?? t.CreatedAt) <= endDate);
    }

    private IQueryable<T> InYear<T>(int year) where T : Transaction
    {
        // PaymentDate wins over CreatedAt, so a transaction created in one year and paid in the
        // next counts only in the year it was paid.
        return _context.Set<T>().Where(t => !t.IsDeleted && (t.PaymentDate ?? t.CreatedAt).Year == year);
    }

    /// <summary>
    /// Totals per label, materialised so that labels can be rewritten in place.
    /// </summary>
    private static async Task<IEnumerable<ReportGroupResult>> SumByAsync<T>(IQueryable<T> transactions, Expression<Func<T, string>> label) where T : Transaction
    {
        // Static and generic so that one grouping serves every range report. The label is an
        // expression tree grouped by the database, so it must be something the query provider can
        // translate.
        return await transactions.GroupBy(label)
            .Select(g => new ReportGroupResult { Label = g.Key, TotalAmount = g.Sum(t => t.Amount) })
            .ToListAsync();
    }
}
