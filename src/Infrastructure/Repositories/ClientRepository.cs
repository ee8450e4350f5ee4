/*
 * Reads clients by id with their current licence, or by CNPJ. It also asks AppDbContext to create
 * a client's own schema.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Clients in the public schema; each read by id loads the current licence.
/// </summary>
public class ClientRepository : Repository<Client>, IClientRepository
{
    public ClientRepository(AppDbContext context) : base(context)
    {
    }

    public override async Task<Client?> GetByIdAsync(int id)
    {
        // Overrides the base FindAsync read so that CurrentLicense comes loaded. The result is
        // null when no client has the id.
        return await _context.Set<Client>().Include(c => c.CurrentLicense).FirstOrDefaultAsync(c => c.Id == id);
    }

    public async Task<Client?> GetByCnpjAsync(string cnpj)
    {
        return await _context.Set<Client>().FirstOrDefaultAsync(c => c.Cnpj == cnpj);
    }

    public async Task CreatePhysicalSchemaAsync(string schemaName)
    {
        // Passes the schema name straight to AppDbContext, which does the work.
        await _context.CreateTenantSchemaAsync(schemaName);
    }
}
