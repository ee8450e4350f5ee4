/*
 * Creates and reads events directly on AppDbContext, with no generic base, no soft-delete filter
 * and no update or delete.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Platform-wide events in the public schema.
/// </summary>
public class EventRepository : IEventRepository
{
    private readonly AppDbContext _context;

    public EventRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<Event?> GetByIdAsync(int id)
    {
        return await _context.Set<Event>().FindAsync(id);
    }

    public async Task<List<Event>> GetAllAsync()
    {
        // Returns every stored event, unfiltered and unordered, with no IsDeleted check.
        return await _context.Set<Event>().ToListAsync();
    }

    public async Task<Event> CreateAsync(Event entity)
    {
        _context.Add(entity);
        // The entity passed in is saved and returned as the same object.
        await _context.SaveChangesAsync();
        return entity;
    }
}
