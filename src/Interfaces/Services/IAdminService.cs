/*
 * Declares admin operations. Unlike the member and user services, create, read and update return
 * the Admin domain entity itself rather than a response DTO. Login returns an AdminLoginResponse.
 */
using Melrarex.Application.DTO.Admin;
using Melrarex.Domain.Entities;

namespace Melrarex.Application.Interfaces.Services
{
    public interface IAdminService
    {
        Task<AdminLoginResponse> LoginAsync(AdminLoginRequest request);
        Task<Admin> CreateAdminAsync(AdminCreateRequest request);
        Task<Admin> GetAdminByIdAsync(int id);
        Task<List<Admin>> GetAllAdminsAsync();
        Task<List<Admin>> GetDeletedAdminsAsync();
        /// <summary>
        /// The update request is named through the DTO namespace prefix, because only
        /// Melrarex.Application.DTO.Admin is imported above.
        /// </summary>
        Task<Admin> UpdateAdminAsync(DTO.AdminUpdateRequest request);
        Task<bool> PermanentDeleteAdminAsync(int id);
        Task<bool> DeleteAdminAsync(int id);
        Task<bool> RestoreAdminAsync(int id);
        Task<bool> ChangeStatusAsync(int id);
    }
}
