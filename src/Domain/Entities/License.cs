using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// A plan bought by a client for a billing period.
/// </summary>
public class License
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public LicensePlan Plan { get; set; }
    public LicenseBilling Billing { get; set; }
    public decimal PricePaid { get; set; }
    public int MemberLimit { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }
}
