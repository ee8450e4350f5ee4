namespace Melrarex.Domain.Enums;

/// <summary>
/// Licence plans, each with its own member limit.
/// </summary>
public enum LicensePlan
{
    Basic,
    Professional,
    Plus
}
