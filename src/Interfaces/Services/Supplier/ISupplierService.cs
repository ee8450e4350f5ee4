/*
 * Declares supplier management: listing, lookup by id or name, deleted listing, create and
 * id-plus-request update. Status change, restore, delete and permanent delete take an id and
 * return a bool.
 */
using Melrarex.Application.DTO.Supplier;

namespace Melrarex.Application.Interfaces.Services.Supplier
{
    public interface ISupplierService
    {
        Task<List<SupplierResponse>> GetAllSuppliersAsync();
        Task<SupplierResponse> GetSupplierByIdAsync(int id);
        /// <summary>
        /// The name lookup returns a list, so zero or several suppliers can match, unlike the
        /// single-result lookup by id.
        /// </summary>
        Task<List<SupplierResponse>> GetSupplierByNameAsync(string name);
        Task<List<SupplierResponse>> GetDeletedSuppliersAsync();
        Task<SupplierResponse> CreateSupplierAsync(SupplierCreateRequest request);
        Task<SupplierResponse> UpdateSupplierAsync(int id, SupplierUpdateRequest request);
        Task<bool> ChangeStatusAsync(int id);
        Task<bool> RestoreSupplierAsync(int id);
        Task<bool> DeleteSupplierAsync(int id);
        Task<bool> PermanentDeleteSupplierAsync(int id);
    }
}
