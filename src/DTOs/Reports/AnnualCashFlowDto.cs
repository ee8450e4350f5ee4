/*
 * Holds twelve-element income, expense and net amount arrays for an annual cash flow, preallocated
 * and zero-filled.
 */
namespace Melrarex.Application.DTOs.Reports;

public class AnnualCashFlowDto
{
    public decimal[] Incomes { get; set; } = new decimal[12];
    public decimal[] Expenses { get; set; } = new decimal[12];
    public decimal[] NetAmounts { get; set; } = new decimal[12];
}
