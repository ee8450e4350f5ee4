/*
 * Declares license management: creation for a client, listing of all licenses, a client's licenses
 * or deleted licenses, update, delete, restore, permanent delete and status change.
 */
using Melrarex.Application.DTO.License;

namespace Melrarex.Application.Interfaces;

public interface ILicenseService
{
    Task<Domain.Entities.License> CreateLicenseAsync(LicenseCreateRequest request);
    Task<List<Domain.Entities.License>> GetAllLicensesAsync();
    Task<IEnumerable<Domain.Entities.License>> GetClientLicensesAsync(int clientId);
    /// <summary>
    /// The request holds only an id, so any change this makes is chosen by the implementation.
    /// </summary>
    Task<Domain.Entities.License> UpdateLicenseAsync(LicenseUpdateRequest request);
    Task<List<Domain.Entities.License>> GetDeletedLicensesAsync();
    Task<bool> PermanentDeleteLicenseAsync(int id);
    Task<bool> DeleteLicenseAsync(int id);
    Task<bool> RestoreLicenseAsync(int id);
    Task<bool> ChangeStatusAsync(int id);
}
