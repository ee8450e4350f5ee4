using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Bank accounts in the current tenant schema.
/// </summary>
public class BankAccountRepository : Repository<BankAccount>, IBankAccountRepository
{
    public BankAccountRepository(AppDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Adds the delta to the stored balance in the database, inside the caller's transaction.
    /// </summary>
    public async Task AdjustBalanceAsync(int id, decimal delta)
    {
        await _context.Set<BankAccount>().Where(b => b.Id == id).ExecuteUpdateAsync(s => s.SetProperty(b => b.Balance, b => b.Balance + delta));
    }
}
