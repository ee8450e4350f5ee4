namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Common reads and writes; GetByIdAsync also finds soft-deleted rows, GetAllAsync leaves them out
/// and GetDeletedAsync lists only them. DeleteAsync removes the row.
/// </summary>
public interface IRepository<T> where T : class
{
    Task<T?> GetByIdAsync(int id);
    Task<List<T>> GetAllAsync();
    Task<List<T>> GetDeletedAsync();
    Task<T> CreateAsync(T entity);
    Task<T> UpdateAsync(T entity);
    Task<bool> DeleteAsync(int id);
}
