namespace Melrarex.Domain.Enums;

/// <summary>
/// Billing cycle of a licence.
/// </summary>
public enum LicenseBilling
{
    Monthly,
    Yearly
}
