namespace Melrarex.Application.DTOs.Reports;

/// <summary>
/// One category's twelve monthly totals, index 0 for the first month.
/// </summary>
public class CategoryMonthlyFlowDto
{
    public string CategoryName { get; set; } = string.Empty;
    public decimal[] Months { get; set; } = new decimal[12];
    public decimal Total => Months.Sum();
}
