/*
 * Issues, lists and manages client licenses. Creation looks up the client and takes price and
 * member limit from LicensePricing for the plan and billing pair. It then sets a one-month or
 * one-year validity from the current UTC time, saves the license, and points the client's
 * CurrentLicenseId at it; these two saves are separate repository calls. Deletion is either a soft
 * IsDeleted flag or a permanent repository delete, and the status toggle flips IsActive. Creation
 * and the per-client listing return new License objects built field by field.
 */
using Melrarex.Domain.Entities;
using Melrarex.Application.Utils;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Application.DTO.License;

namespace Melrarex.Application.Services;

public class LicenseService : Melrarex.Application.Interfaces.ILicenseService
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly IClientRepository _clientRepository;

    public LicenseService(ILicenseRepository licenseRepository, IClientRepository clientRepository)
    {
        _licenseRepository = licenseRepository;
        _clientRepository = clientRepository;
    }

    public async Task<License> CreateLicenseAsync(LicenseCreateRequest request)
    {
        // An unknown client raises ArgumentException with a message naming the id, unlike the
        // NotFound exceptions elsewhere in this class.
        var client = await _clientRepository.GetByIdAsync(request.ClientId);

        if (client == null)
            throw new ArgumentException($"Não foi possível gerar a licença: O cliente com ID {request.ClientId} não foi encontrado.");

        // An unsupported plan and billing pair throws here, before any date is computed or
        // anything is saved. Example: Professional with Yearly gives 1320.00 and a 500-member
        // limit.
        var (price, memberLimit) = LicensePricing.GetPlanDetails(request.Plan, request.Billing);

        var startDate = DateTime.UtcNow;
        // Any billing other than Monthly runs one year. AddMonths clamps to the end of a shorter
        // month, so a start on the 31st ends on the next month's last day when that month is
        // shorter.
        var endDate = request.Billing == LicenseBilling.Monthly
            ? startDate.AddMonths(1)
            : startDate.AddYears(1);

        var license = new License
        {
            ClientId = request.ClientId,
            Plan = request.Plan,
            Billing = request.Billing,
            PricePaid = price,
            MemberLimit = memberLimit,
            StartDate = startDate,
            EndDate = endDate,
            IsActive = true
        };

        var savedLicense = await _licenseRepository.CreateAsync(license);

        // Set only after the save, because the license Id comes from the saved record.
        client.CurrentLicenseId = savedLicense.Id;

        await _clientRepository.UpdateAsync(client);

        return new License
        {
            Id = savedLicense.Id,
            ClientId = savedLicense.ClientId,
            Plan = savedLicense.Plan,
            Billing = savedLicense.Billing,
            PricePaid = savedLicense.PricePaid,
            MemberLimit = savedLicense.MemberLimit,
            EndDate = savedLicense.EndDate,
            StartDate = savedLicense.StartDate,
            IsActive = savedLicense.IsActive
        };
    }

    public async Task<List<License>> GetAllLicensesAsync()
    {
        var licenses = await _licenseRepository.GetAllAsync();
        return licenses;
    }

    /// <summary>
    /// Select is deferred, so the copies are built each time the result is enumerated. ClientId and
    /// StartDate are not copied and keep their default values.
    /// </summary>
    public async Task<IEnumerable<License>> GetClientLicensesAsync(int clientId)
    {
        var licenses = await _licenseRepository.GetByClientIdAsync(clientId);

        return licenses.Select(l => new License
        {
            Id = l.Id,
            Plan = l.Plan,
            Billing = l.Billing,
            PricePaid = l.PricePaid,
            MemberLimit = l.MemberLimit,
            EndDate = l.EndDate,
            IsActive = l.IsActive
        });
    }

    public async Task<License> UpdateLicenseAsync(LicenseUpdateRequest request)
    {
        var license = await _licenseRepository.GetByIdAsync(request.Id);

        if (license == null)
            throw new Exception(ErrorType.NotFound.ToString());

        var updatedLicense = await _licenseRepository.UpdateAsync(license);


        return new License
        {
            Id = updatedLicense.Id
        };

    }

    public async Task<List<License>> GetDeletedLicensesAsync()
    {
        return await _licenseRepository.GetDeletedAsync();
    }

    public async Task<bool> PermanentDeleteLicenseAsync(int id)
    {
        var license = await _licenseRepository.GetByIdAsync(id);

        if (license == null)
            throw new Exception(ErrorType.NotFound.ToString());
        return await _licenseRepository.DeleteAsync(id);
    }

    /// <summary>
    /// Soft delete: sets IsDeleted and saves. The license row and any client's CurrentLicenseId
    /// pointing to it are left untouched.
    /// </summary>
    public async Task<bool> DeleteLicenseAsync(int id)
    {
        var license = await _licenseRepository.GetByIdAsync(id);

        if (license == null)
            throw new Exception(ErrorType.NotFound.ToString());
        license.IsDeleted = true;
        await _licenseRepository.UpdateAsync(license);
        return true;

    }

    public async Task<bool> RestoreLicenseAsync(int id)
    {
        var license = await _licenseRepository.GetByIdAsync(id);

        if (license == null)
            throw new Exception(ErrorType.NotFound.ToString());
        license.IsDeleted = false;
        await _licenseRepository.UpdateAsync(license);
        return true;
    }

    /// <summary>
    /// Flips IsActive, which client reads expose as IsLicenseActive; the start and end dates do not
    /// change.
    /// </summary>
    public async Task<bool> ChangeStatusAsync(int id)
    {
        var license = await _licenseRepository.GetByIdAsync(id);

        if (license == null)
            throw new Exception(ErrorType.NotFound.ToString());

        // Simple status toggle
        license.IsActive = !license.IsActive;

        await _licenseRepository.UpdateAsync(license);
        return true;
    }
}
