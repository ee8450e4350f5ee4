namespace Melrarex.Application.DTO.Financial;

/// <summary>
/// One month of the yearly flow.
/// </summary>
public class AnnualFlowDto
{
    public int MonthNumber { get; set; }
    public string MonthName { get; set; } = string.Empty;
    public decimal Income { get; set; }
    public decimal Expense { get; set; }
    public decimal Net { get; set; }
}
