/*
 * Declares category management. Active and deleted categories are listed separately, single
 * lookups come with and without children, and create and update take an id-free or an
 * id-plus-request form. Delete, restore and permanent delete return a bool.
 */
using Melrarex.Application.DTO.Category;

namespace Melrarex.Application.Interfaces.Services.Category
{
    public interface ICategoryService
    {
        Task<IEnumerable<CategoryResponse>> GetAllCategoriesAsync();
        Task<IEnumerable<CategoryResponse>> GetDeletedCategoriesAsync();
        Task<CategoryResponse> GetCategoryByIdAsync(int id);
        /// <summary>
        /// Returns the same CategoryResponse type as GetCategoryByIdAsync, so callers tell the two
        /// apart only by which method they call.
        /// </summary>
        Task<CategoryResponse> GetCategoryByIdWithChildrenAsync(int id);
        Task<CategoryResponse> CreateCategoryAsync(CategoryCreateRequest request);
        Task<CategoryResponse> UpdateCategoryAsync(int id, CategoryUpdateRequest request);
        Task<bool> DeleteCategoryAsync(int id);
        Task<bool> RestoreCategoryAsync(int id);
        Task<bool> PermanentDeleteCategoryAsync(int id);
    }
}
