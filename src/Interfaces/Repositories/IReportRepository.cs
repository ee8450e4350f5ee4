/*
 * Declares the data-access side of reporting, with the same method names as IReportService. The
 * six date-range queries already return ReportGroupResult. The two annual queries return raw row
 * types that still have to be assembled.
 */
using Melrarex.Application.DTOs.Reports;

namespace Melrarex.Application.Interfaces.Repositories;

public interface IReportRepository
{
    Task<IEnumerable<ReportGroupResult>> GetIncomesByCategoryAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetIncomesByPaymentMethodAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByCategoryAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByPaymentMethodAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesByAccountAsync(DateTime startDate, DateTime endDate);
    Task<IEnumerable<ReportGroupResult>> GetExpensesBySupplierAsync(DateTime startDate, DateTime endDate);
    /// <summary>
    /// Returns CashFlowRawResult rows rather than the AnnualCashFlowDto that IReportService's
    /// method of the same name returns.
    /// </summary>
    Task<IEnumerable<CashFlowRawResult>> GetAnnualCashFlowAsync(int year);
    Task<IEnumerable<CategoryMonthlyQueryResult>> GetAnnualCashFlowByCategoryAsync(int year);
}
