/*
 * Maps each plan and billing pair to a price and a member limit. The limit depends only on the
 * plan, and any pair outside the six listed cases throws ArgumentException.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.Utils;
public static class LicensePricing
{
    public static (decimal Price, int MemberLimit) GetPlanDetails(LicensePlan plan, LicenseBilling billing)
    {
        return (plan, billing) switch
        {
            // Básico
            (LicensePlan.Basic, LicenseBilling.Monthly) => (70.00m, 250),
            (LicensePlan.Basic, LicenseBilling.Yearly) => (720.00m, 250),

            // Profissional
            (LicensePlan.Professional, LicenseBilling.Monthly) => (130.00m, 500),
            (LicensePlan.Professional, LicenseBilling.Yearly) => (1320.00m, 500),

            // Plus
            (LicensePlan.Plus, LicenseBilling.Monthly) => (220.00m, 1000),
            (LicensePlan.Plus, LicenseBilling.Yearly) => (2220.00m, 1000),

            _ => throw new ArgumentException("Combinação inválida.")
        };
    }
}
