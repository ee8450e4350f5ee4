namespace Melrarex.Application.DTO.Financial;

/// <summary>
/// Balance of the active accounts and the chosen month's totals.
/// </summary>
public class DashboardSummaryDto
{
    public decimal TotalBalance { get; set; }
    public decimal MonthIncome { get; set; }
    public decimal MonthExpense { get; set; }
    public decimal MonthNet { get; set; }
}
