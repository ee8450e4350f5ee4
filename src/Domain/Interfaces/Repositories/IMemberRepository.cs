using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Members in the current tenant schema.
/// </summary>
public interface IMemberRepository : IRepository<Member>
{
    Task<int> GetTotalMembersCountAsync();
    Task<Member?> GetByCpfAsync(string cpf);
}
