/*
 * Builds the financial dashboard from three repository queries. The first gives the total active
 * balance and the selected month's income and expense sums, the second a per-month flow for the
 * selected year, and the third the selected month's expenses by category. Rows are split by
 * TransactionType and reshaped into DTOs. Net values are income minus expense, and each category's
 * share is measured against that month's total expense.
 */
using Melrarex.Application.DTO.Financial;
using Melrarex.Application.Interfaces.Services.Financial;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services.Financial;

public class FinancialDashboardService : IFinancialDashboardService
{
    private readonly IFinancialReportRepository _financialReportRepository;
    private readonly ITenantProvider _tenantProvider;

    public FinancialDashboardService(
        IFinancialReportRepository financialReportRepository,
        ITenantProvider tenantProvider)
    {
        _financialReportRepository = financialReportRepository;
        _tenantProvider = tenantProvider;
    }

    public async Task<FinancialDashboardResponse> GetDashboardDataAsync(FinancialDashboardRequest request)
    {
        var clientId = _tenantProvider.GetClientId();
        
        // 1. Fetch Summary
        var totalBalance = await _financialReportRepository.GetTotalActiveBalanceAsync();
        var selectedMonthSums = await _financialReportRepository.GetMonthlySumsAsync(request.Month, request.Year);
        
        // FirstOrDefault takes the first row of each type. A month with no rows of a type yields
        // 0; for example, income 500 with no expense rows gives MonthNet 500.
        var selectedMonthIncome = selectedMonthSums.FirstOrDefault(s => s.Type == TransactionType.Income)?.Amount ?? 0m;
        var selectedMonthExpense = selectedMonthSums.FirstOrDefault(s => s.Type == TransactionType.Expense)?.Amount ?? 0m;
        var selectedMonthNet = selectedMonthIncome - selectedMonthExpense;

        var summary = new DashboardSummaryDto
        {
            TotalBalance = totalBalance,
            MonthIncome = selectedMonthIncome,
            MonthExpense = selectedMonthExpense,
            MonthNet = selectedMonthNet
        };

        // 2. Fetch Annual Flow
        var annualFlowQuery = await _financialReportRepository.GetAnnualFlowAsync(request.Year);
        
        // Fill in all 12 months for the selected year, defaulting to 0 if no transactions made
        var annualFlow = new List<AnnualFlowDto>();
        var monthNames = new[] { "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };
        
        // Months without rows still get an entry because Sum over an empty set is 0. The list
        // therefore always holds 12 items from January to December, each labelled from monthNames
        // at index i - 1.
        for (int i = 1; i <= 12; i++)
        {
            var monthIncome = annualFlowQuery.Where(f => f.Month == i && f.Type == TransactionType.Income).Sum(f => f.Amount);
            var monthExpense = annualFlowQuery.Where(f => f.Month == i && f.Type == TransactionType.Expense).Sum(f => f.Amount);
            var monthNet = monthIncome - monthExpense;

            annualFlow.Add(new AnnualFlowDto
            {
                MonthNumber = i,
                MonthName = monthNames[i - 1],
                Income = monthIncome,
                Expense = monthExpense,
                Net = monthNet
            });
        }

        // 3. Fetch Categories Distribution
        var expensesByCategoryQuery = await _financialReportRepository.GetExpensesByCategoryAsync(request.Month, request.Year);
        // This total is the divisor for every share. For example, a category of 50 out of a 200
        // total gives 25.00 after rounding to two decimals.
        var totalExpensesAmount = expensesByCategoryQuery.Sum(c => c.Amount);

        var expensesByCategory = expensesByCategoryQuery.Select(c => new CategoryExpenseDistributionDto
        {
            CategoryId = c.CategoryId,
            CategoryName = c.CategoryName,
            Amount = c.Amount,
            Percentage = totalExpensesAmount > 0 ? Math.Round((c.Amount / totalExpensesAmount) * 100, 2) : 0m
        }).ToList();

        return new FinancialDashboardResponse
        {
            Summary = summary,
            AnnualFlow = annualFlow,
            ExpensesByCategory = expensesByCategory
        };
    }
}
