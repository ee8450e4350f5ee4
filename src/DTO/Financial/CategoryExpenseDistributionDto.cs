/*
 * Holds one category's expense amount and its percentage share within an expense breakdown.
 */
namespace Melrarex.Application.DTO.Financial;

public class CategoryExpenseDistributionDto
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal Percentage { get; set; }
}
