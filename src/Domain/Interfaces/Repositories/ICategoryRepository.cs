using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Categories in the current tenant schema.
/// </summary>
public interface ICategoryRepository : IRepository<Category>
{
    Task<Category?> GetByIdWithChildrenAsync(int id);
    Task DeleteAsync(IEnumerable<Category> categories);
}
