using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Users in the current tenant schema.
/// </summary>
public interface IUserRepository : IRepository<User>
{
    Task<User?> GetByCpfAsync(string cpf);
}
