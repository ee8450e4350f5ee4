/*
 * Adds to the common repository a read of every licence that belongs to one client.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Licences in the public schema.
/// </summary>
public class LicenseRepository : Repository<License>, ILicenseRepository
{
    public LicenseRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<List<License>> GetByClientIdAsync(int clientId)
    {
        // Unlike the base GetAllAsync, this includes soft-deleted licences. An unknown client id
        // gives an empty list.
        return await _context.Set<License>().Where(l => l.ClientId == clientId).ToListAsync();
    }
}
