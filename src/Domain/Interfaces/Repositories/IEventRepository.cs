using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Platform-wide events in the public schema.
/// </summary>
public interface IEventRepository
{
    Task<Event?> GetByIdAsync(int id);
    Task<List<Event>> GetAllAsync();
    Task<Event> CreateAsync(Event entity);
}
