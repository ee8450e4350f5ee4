/*
 * Pairs a grouping label with the total amount reported for that group.
 */
namespace Melrarex.Application.DTOs.Reports;

public class ReportGroupResult
{
    public string Label { get; set; } = null!;
    public decimal TotalAmount { get; set; }
}
