/// <summary>
/// Per-month totals of income and expense, keyed by an integer month.
/// </summary>
public class CashFlowRawResult
{
    public int Month { get; set; }
    public decimal TotalIncome { get; set; }
    public decimal TotalExpense { get; set; }
}
