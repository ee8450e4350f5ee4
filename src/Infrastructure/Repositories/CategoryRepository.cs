/*
 * Reads and hard-deletes categories through the shared AppDbContext. It adds two things to the
 * common repository: a read that loads a category together with its children, and a delete of a
 * given set of categories.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Categories in the current tenant schema.
/// </summary>
public class CategoryRepository : Repository<Category>, ICategoryRepository
{
    public CategoryRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<Category?> GetByIdWithChildrenAsync(int id)
    {
        // Include loads the Children collection in the same query. The result is null when no
        // category has the id.
        return await _context.Set<Category>().Include(c => c.Children).FirstOrDefaultAsync(c => c.Id == id);
    }

    public async Task DeleteAsync(IEnumerable<Category> categories)
    {
        // RemoveRange removes the rows outright rather than setting IsDeleted, and the single
        // SaveChangesAsync writes all of them.
        _context.RemoveRange(categories);
        await _context.SaveChangesAsync();
    }
}
