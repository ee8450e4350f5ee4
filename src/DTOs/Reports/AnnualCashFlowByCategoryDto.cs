/*
 * Holds a year's cash flow split into income and expense category lists, with twelve-element
 * arrays for total incomes, total expenses and net amounts.
 */
namespace Melrarex.Application.DTOs.Reports;

public class AnnualCashFlowByCategoryDto
{
    public List<CategoryMonthlyFlowDto> IncomeCategories { get; set; } = new();
    public List<CategoryMonthlyFlowDto> ExpenseCategories { get; set; } = new();
    public decimal[] TotalIncomes { get; set; } = new decimal[12];
    public decimal[] TotalExpenses { get; set; } = new decimal[12];
    public decimal[] NetAmounts { get; set; } = new decimal[12];
}
