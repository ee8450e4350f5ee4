/*
 * Declares the reporting contract. Six queries group incomes or expenses over a start and end date
 * into ReportGroupResult sequences, and two build a whole-year cash flow for the given year.
 */
using Melrarex.Application.DTOs.Reports;

namespace Melrarex.Application.Interfaces;

public interface IReportService
{
    Task<IEnumerable<ReportGroupResult>> GetIncomesByCategoryAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetIncomesByPaymentMethodAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByCategoryAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByPaymentMethodAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByAccountAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesBySupplierAsync(DateTime startDate, DateTime endDate);
    /// <summary>
    /// These annual results are shaped DTOs, while the repository methods of the same names return
    /// raw row types. An implementation has to turn those rows into these objects.
    /// </summary>
    Task<AnnualCashFlowDto> GetAnnualCashFlowAsync(int year);
    Task<AnnualCashFlowByCategoryDto> GetAnnualCashFlowByCategoryAsync(int year);
}
