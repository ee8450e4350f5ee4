/*
 * Adds a member count and a lookup by CPF to the common repository.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Members in the current tenant schema.
/// </summary>
public class MemberRepository : Repository<Member>, IMemberRepository
{
    public MemberRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<int> GetTotalMembersCountAsync()
    {
        // Counts only members whose IsDeleted is false.
        return await _context.Set<Member>().CountAsync(m => !m.IsDeleted);
    }

    public async Task<Member?> GetByCpfAsync(string cpf)
    {
        // Ignores IsDeleted, so a CPF held by a soft-deleted member is still found. The result is
        // null when nothing matches.
        return await _context.Set<Member>().FirstOrDefaultAsync(m => m.Cpf == cpf);
    }
}
