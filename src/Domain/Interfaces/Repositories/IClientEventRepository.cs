using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Audit events in the current tenant schema.
/// </summary>
public interface IClientEventRepository
{
    Task<ClientEvent> CreateAsync(ClientEvent entity);
    Task<ClientEvent?> GetByIdAsync(long id);
    /// <summary>
    /// Newest first; returns the page and the total count of matching events.
    /// </summary>
    Task<(List<ClientEvent> Items, int Total)> GetPagedAsync(EventEntityType? entityType, int? entityId, ClientEventType? type, DateTime? from, DateTime? to, int page, int pageSize);
    /// <summary>
    /// An entity's events, oldest first.
    /// </summary>
    Task<List<ClientEvent>> GetByEntityAsync(EventEntityType entityType, int entityId);
}
