/*
 * Builds financial reports by passing a date range or a year to the report repository and shaping
 * the rows it returns. Grouped income and expense reports are returned as the repository gives
 * them, except the payment-method ones, whose labels are replaced with Portuguese display names.
 * The two annual reports spread monthly rows into twelve-slot arrays indexed by month. The
 * category version also groups amounts per category and sorts the categories by total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTOs.Reports;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Interfaces.Repositories;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services
{
    public class ReportService : IReportService
    {
        /// <summary>
        /// This is the only dependency, and the service keeps no state of its own between calls.
        /// </summary>
        private readonly IReportRepository _reportRepository;

        public ReportService(IReportRepository reportRepository)
        {
            _reportRepository = reportRepository;
        }

        public async Task<IEnumerable<ReportGroupResult>> GetIncomesByCategoryAsync(DateTime startDate, DateTime endDate)
        {
            return await _reportRepository.GetIncomesByCategoryAsync(startDate, endDate);
        }

        /// <summary>
        /// The repository's labels are rewritten before returning (see TranslatePaymentMethods).
        /// The expense version below does the same.
        /// </summary>
        public async Task<IEnumerable<ReportGroupResult>> GetIncomesByPaymentMethodAsync(DateTime startDate, DateTime endDate)
        {
            var data = await _reportRepository.GetIncomesByPaymentMethodAsync(startDate, endDate);
            return TranslatePaymentMethods(data);
        }

        public async Task<IEnumerable<ReportGroupResult>> GetExpensesByCategoryAsync(DateTime startDate, DateTime endDate)
        {
            return await _reportRepository.GetExpensesByCategoryAsync(startDate, endDate);
        }

        public async Task<IEnumerable<ReportGroupResult>> GetExpensesByPaymentMethodAsync(DateTime startDate, DateTime endDate)
        {
            var data = await _reportRepository.GetExpensesByPaymentMethodAsync(startDate, endDate);
            return TranslatePaymentMethods(data);
        }

        public async Task<IEnumerable<ReportGroupResult>> GetExpensesByAccountAsync(DateTime startDate, DateTime endDate)
        {
            return await _reportRepository.GetExpensesByAccountAsync(startDate, endDate);
        }

        public async Task<IEnumerable<ReportGroupResult>> GetExpensesBySupplierAsync(DateTime startDate, DateTime endDate)
        {
            return await _reportRepository.GetExpensesBySupplierAsync(startDate, endDate);
        }
        /// <summary>
        /// Changes each item's Label in place and returns the same sequence. data must therefore
        /// hold fixed items: a sequence that rebuilt its items on each enumeration would give the
        /// caller the untranslated labels.
        /// </summary>
        private IEnumerable<ReportGroupResult> TranslatePaymentMethods(IEnumerable<ReportGroupResult> data)
        {
            foreach (var item in data)
            {
                // Matching is exact and case-sensitive, and any label not listed, including null,
                // passes through unchanged. For example, "Pix" becomes "PIX" but "pix" stays
                // "pix".
                item.Label = item.Label switch
                {
                    "Cash" => "Dinheiro",
                    "Check" => "Cheque",
                    "Deposit" => "Depósito",
                    "Transfer" => "Transferência",
                    "DebitCard" => "Cartão de débito",
                    "CreditCard" => "Cartão de crédito",
                    "BankSlip" => "Boleto",
                    "Invoice" => "Fatura",
                    "InternetBanking" => "Internet",
                    "Pix" => "PIX",
                    _ => item.Label
                };
            }
            return data;
        }

        /// <summary>
        /// Each row is written into the slot for its month. A second row for the same month
        /// replaces the first rather than adding to it. Example: Month 3 with income 500 and
        /// expense 200 fills slot 2 with 500, 200 and a net of 300.
        /// </summary>
        public async Task<AnnualCashFlowDto> GetAnnualCashFlowAsync(int year)
        {
            var monthlyData = await _reportRepository.GetAnnualCashFlowAsync(year);

            var result = new AnnualCashFlowDto();

            foreach (var row in monthlyData)
            {
                // Months arrive numbered 1 to 12. Rows outside that range are skipped, and a month
                // with no row keeps the array's starting value.
                int monthIndex = row.Month - 1;

                if (monthIndex >= 0 && monthIndex < 12)
                {
                    result.Incomes[monthIndex] = row.TotalIncome;
                    result.Expenses[monthIndex] = row.TotalExpense;
                    result.NetAmounts[monthIndex] = row.TotalIncome - row.TotalExpense;
                }
            }

            return result;
        }
        /// <summary>
        /// Unlike the plain annual report, amounts are added here, so several rows for the same
        /// month and category accumulate.
        /// </summary>
        public async Task<AnnualCashFlowByCategoryDto> GetAnnualCashFlowByCategoryAsync(int year)
        {
            var monthlyData = await _reportRepository.GetAnnualCashFlowByCategoryAsync(year);

            var result = new AnnualCashFlowByCategoryDto();

            var incomeMap = new Dictionary<string, decimal[]>();
            var expenseMap = new Dictionary<string, decimal[]>();

            foreach (var row in monthlyData)
            {
                int monthIndex = row.Month - 1;

                if (monthIndex >= 0 && monthIndex < 12)
                {
                    // Only the Income value counts as income; every other TransactionType value is
                    // treated as expense.
                    bool isIncome = row.TransactionType == (int)Domain.Enums.TransactionType.Income;

                    var targetMap = isIncome ? incomeMap : expenseMap;

                    // Null, empty and whitespace category names all share one "Sem Categoria"
                    // line.
                    string catName = string.IsNullOrWhiteSpace(row.CategoryName) ? "Sem Categoria" : row.CategoryName;

                    if (!targetMap.ContainsKey(catName))
                    {
                        // A new category gets a twelve-slot array, which stays zero for months
                        // with no rows.
                        targetMap[catName] = new decimal[12];
                    }

                    targetMap[catName][monthIndex] += row.TotalAmount;

                    if (isIncome)
                    {
                        result.TotalIncomes[monthIndex] += row.TotalAmount;
                    }
                    else
                    {
                        result.TotalExpenses[monthIndex] += row.TotalAmount;
                    }

                    // Net is recomputed from the running totals after every row, so after the loop
                    // it is that month's income minus expense. For example, 1000 in and 300 out in
                    // January gives 700 in slot 0.
                    result.NetAmounts[monthIndex] = result.TotalIncomes[monthIndex] - result.TotalExpenses[monthIndex];
                }
            }
            // Categories are ordered by the DTO's Total, largest first. OrderByDescending is
            // stable, so ties keep the dictionary's enumeration order.
            result.IncomeCategories = incomeMap.Select(kv => new CategoryMonthlyFlowDto
            {
                CategoryName = kv.Key,
                Months = kv.Value
            }).OrderByDescending(c => c.Total).ToList();

            result.ExpenseCategories = expenseMap.Select(kv => new CategoryMonthlyFlowDto
            {
                CategoryName = kv.Key,
                Months = kv.Value
            }).OrderByDescending(c => c.Total).ToList();

            return result;
        }
    }
}
