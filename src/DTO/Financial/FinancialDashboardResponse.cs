/*
 * Bundles a dashboard summary, an annual flow list and a per-category expense breakdown, all
 * initialized empty rather than null.
 */
namespace Melrarex.Application.DTO.Financial;

public class FinancialDashboardResponse
{
    public DashboardSummaryDto Summary { get; set; } = new();
    public List<AnnualFlowDto> AnnualFlow { get; set; } = new();
    public List<CategoryExpenseDistributionDto> ExpensesByCategory { get; set; } = new();
}
