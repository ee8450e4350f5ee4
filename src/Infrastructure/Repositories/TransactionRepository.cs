/*
 * Adds to the common repository yes-or-no checks of whether any transaction refers to a given
 * account, category, member or supplier, plus a read of active transactions by type.
 */
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Transactions in the current tenant schema, read back as IncomeTransaction or ExpenseTransaction; the ExistsBy checks count soft-deleted rows too.
/// </summary>
public class TransactionRepository : Repository<Transaction>, ITransactionRepository
{
    public TransactionRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<bool> ExistsByAccountAsync(int accountId)
    {
        // Any row counts, soft-deleted or not, so an account used only by deleted transactions
        // still reports true.
        return await _context.Set<Transaction>().AnyAsync(t => t.AccountId == accountId);
    }

    public async Task<bool> ExistsByCategoryAsync(int categoryId)
    {
        return await _context.Set<Transaction>().AnyAsync(t => t.CategoryId == categoryId);
    }

    public async Task<bool> ExistsByMemberAsync(int memberId)
    {
        // Queries the IncomeTransaction set because MemberId is read there; the supplier check
        // likewise reads ExpenseTransaction.
        return await _context.Set<IncomeTransaction>().AnyAsync(t => t.MemberId == memberId);
    }

    public async Task<bool> ExistsBySupplierAsync(int supplierId)
    {
        return await _context.Set<ExpenseTransaction>().AnyAsync(t => t.SupplierId == supplierId);
    }

    public async Task<List<Transaction>> GetByTypeAsync(TransactionType type)
    {
        // Unlike the ExistsBy checks, this read leaves out soft-deleted transactions.
        return await _context.Set<Transaction>().Where(t => t.Type == type && !t.IsDeleted).ToListAsync();
    }
}
