using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Income and expense transactions in the current tenant schema.
/// </summary>
public interface ITransactionRepository : IRepository<Transaction>
{
    Task<bool> ExistsByAccountAsync(int accountId);
    Task<bool> ExistsByCategoryAsync(int categoryId);
    Task<bool> ExistsByMemberAsync(int memberId);
    Task<bool> ExistsBySupplierAsync(int supplierId);
    Task<List<Transaction>> GetByTypeAsync(TransactionType type);
}
