using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Licences in the public schema.
/// </summary>
public interface ILicenseRepository : IRepository<License>
{
    Task<List<License>> GetByClientIdAsync(int clientId);
}
