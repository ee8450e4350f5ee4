namespace Melrarex.Application.DTO.Supplier;

/// <summary>
/// Null fields keep their stored values; the document cannot be changed.
/// </summary>
public class SupplierUpdateRequest
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Phone { get; set; }
    public string? AccountNumber { get; set; }
    public string? Agency { get; set; }
    public string? Bank { get; set; }
}
