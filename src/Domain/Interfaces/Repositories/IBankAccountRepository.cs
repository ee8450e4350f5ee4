using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Bank accounts in the current tenant schema.
/// </summary>
public interface IBankAccountRepository : IRepository<BankAccount>
{
    Task AdjustBalanceAsync(int id, decimal delta);
}
