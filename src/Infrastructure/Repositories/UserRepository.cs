/*
 * Adds a lookup of a user by CPF to the common repository.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Users in the current tenant schema.
/// </summary>
public class UserRepository : Repository<User>, IUserRepository
{
    public UserRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<User?> GetByCpfAsync(string cpf)
    {
        // Does not check IsDeleted, so a soft-deleted user's CPF is still found. The result is
        // null when nothing matches.
        return await _context.Set<User>().FirstOrDefaultAsync(u => u.Cpf == cpf);
    }
}
