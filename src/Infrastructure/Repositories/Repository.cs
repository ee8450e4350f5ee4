/*
 * Gives each entity repository its shared reads and writes over one AppDbContext. IsDeleted and Id
 * are reached by name through EF.Property, so any T used here must map both properties. Reads can
 * filter on IsDeleted, while DeleteAsync removes rows outright in SQL.
 */
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Common reads and writes of an entity with an int Id and an IsDeleted flag.
/// </summary>
public class Repository<T> : IRepository<T> where T : class
{
    protected readonly AppDbContext _context;

    public Repository(AppDbContext context)
    {
        _context = context;
    }

    public virtual async Task<T?> GetByIdAsync(int id)
    {
        // FindAsync returns an entity the context already tracks without querying, and it ignores
        // IsDeleted, so soft-deleted rows are found too.
        return await _context.Set<T>().FindAsync(id);
    }

    public async Task<List<T>> GetAllAsync()
    {
        return await _context.Set<T>().Where(e => !EF.Property<bool>(e, "IsDeleted")).ToListAsync();
    }

    public async Task<List<T>> GetDeletedAsync()
    {
        return await _context.Set<T>().Where(e => EF.Property<bool>(e, "IsDeleted")).ToListAsync();
    }

    public async Task<T> CreateAsync(T entity)
    {
        _context.Add(entity);
        await _context.SaveChangesAsync();
        return entity;
    }

    public async Task<T> UpdateAsync(T entity)
    {
        // Update marks every property as modified, so the whole row is written from the given
        // object, not just the fields that changed.
        _context.Update(entity);
        await _context.SaveChangesAsync();
        return entity;
    }

    public async Task<bool> DeleteAsync(int id)
    {
        // ExecuteDeleteAsync runs at once, bypassing the change tracker and SaveChangesAsync. It
        // returns false when no row has the id.
        return await _context.Set<T>().Where(e => EF.Property<int>(e, "Id") == id).ExecuteDeleteAsync() > 0;
    }
}
