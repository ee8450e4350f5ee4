/// <summary>
/// One category's summed amount for one month and one transaction type, with the category's name.
/// </summary>
public class CategoryMonthlyQueryResult
{
    public int CategoryId { get; set; }
    public int TransactionType { get; set; }
    public int Month { get; set; }
    public decimal TotalAmount { get; set; }
    public string CategoryName { get; set; } = string.Empty;
}
