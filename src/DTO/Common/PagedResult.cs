namespace Melrarex.Application.DTO.Common;

/// <summary>
/// One page of items with the total count of all matching items.
/// </summary>
public class PagedResult<T>
{
    public List<T> Items { get; set; } = new();
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int Total { get; set; }
}
