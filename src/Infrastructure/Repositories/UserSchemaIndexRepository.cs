/*
 * Keeps index rows keyed by CPF, with create, lookup, key change and delete, all run on
 * AppDbContext directly.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// The global CPF-to-schema index, keyed by CPF.
/// </summary>
public class UserSchemaIndexRepository : IUserSchemaIndexRepository
{
    private readonly AppDbContext _context;

    public UserSchemaIndexRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<UserSchemaIndex?> GetByCpfAsync(string cpf)
    {
        // The CPF string is the primary key value that FindAsync looks up.
        return await _context.Set<UserSchemaIndex>().FindAsync(cpf);
    }

    public async Task<UserSchemaIndex> CreateAsync(UserSchemaIndex entity)
    {
        _context.Add(entity);
        await _context.SaveChangesAsync();
        return entity;
    }

    public async Task UpdateCpfAsync(string oldCpf, string newCpf)
    {
        // Changes the key in place in SQL without loading the row. If no row has oldCpf, nothing
        // changes and no error is raised.
        await _context.Set<UserSchemaIndex>().Where(u => u.Cpf == oldCpf).ExecuteUpdateAsync(s => s.SetProperty(u => u.Cpf, newCpf));
    }

    public async Task<bool> DeleteAsync(string cpf)
    {
        // Runs the delete straight in SQL and returns false when no row had the CPF.
        return await _context.Set<UserSchemaIndex>().Where(u => u.Cpf == cpf).ExecuteDeleteAsync() > 0;
    }
}
