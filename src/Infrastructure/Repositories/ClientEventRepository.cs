/*
 * Stores client events and reads them back in three ways: one at a time, as a filtered page, or as
 * one entity's full history. It has a long key and no generic base, so it offers no update or
 * delete.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Audit events in the current tenant schema.
/// </summary>
public class ClientEventRepository : IClientEventRepository
{
    private readonly AppDbContext _context;

    public ClientEventRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<ClientEvent> CreateAsync(ClientEvent entity)
    {
        _context.Add(entity);
        await _context.SaveChangesAsync();
        return entity;
    }

    public async Task<ClientEvent?> GetByIdAsync(long id)
    {
        return await _context.Set<ClientEvent>().FindAsync(id);
    }

    public async Task<(List<ClientEvent> Items, int Total)> GetPagedAsync(EventEntityType? entityType, int? entityId, ClientEventType? type, DateTime? from, DateTime? to, int page, int pageSize)
    {
        // Each null filter drops its own condition, so with all five null every event matches. The
        // from and to bounds are both inclusive.
        var query = _context.Set<ClientEvent>().Where(e =>
            (entityType == null || e.EntityType == entityType) &&
            (entityId == null || e.EntityId == entityId) &&
            (type == null || e.Type == type) &&
            (from == null || e.CreationTime >= from) &&
            (to == null || e.CreationTime <= to));
        // Sorts newest first, and Id breaks ties between equal times so pages stay stable. Pages
        // count from 1: page 1 with pageSize 20 skips 0 rows and takes 20, and page 3 skips 40.
        var items = await query.OrderByDescending(e => e.CreationTime).ThenByDescending(e => e.Id)
            .Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
        // Total counts every match across all pages, in a second query run after the page is read.
        return (items, await query.CountAsync());
    }

    public async Task<List<ClientEvent>> GetByEntityAsync(EventEntityType entityType, int entityId)
    {
        // Sorts oldest first so the list reads as a timeline of one entity, with Id ordering
        // events that share a time.
        return await _context.Set<ClientEvent>().Where(e => e.EntityType == entityType && e.EntityId == entityId)
            .OrderBy(e => e.CreationTime).ThenBy(e => e.Id).ToListAsync();
    }
}
