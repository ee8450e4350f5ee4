/*
 * Looks up admins in the public schema, adding an e-mail search to the shared Repository base.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Admins in the public schema.
/// </summary>
public class AdminRepository : Repository<Admin>, IAdminRepository
{
    public AdminRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<Admin?> GetByEmailAsync(string email)
    {
        // Filters only on Email, not on IsDeleted, so a soft-deleted admin is still returned; null
        // when none matches.
        return await _context.Set<Admin>().FirstOrDefaultAsync(a => a.Email == email);
    }
}
