using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Admins in the public schema.
/// </summary>
public interface IAdminRepository : IRepository<Admin>
{
    Task<Admin?> GetByEmailAsync(string email);
}
