/*
 * Carries the client id, plan and billing choice for creating a license.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.License;

public class LicenseCreateRequest
{
    public int ClientId { get; set; }
    public LicensePlan Plan { get; set; }
    public LicenseBilling Billing { get; set; }
}
