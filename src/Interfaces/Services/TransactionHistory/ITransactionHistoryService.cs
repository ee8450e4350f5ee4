/*
 * Declares history recording for transactions, with the same shape as the bank account history
 * contract. A snapshot method pairs with record methods for create, update, delete, restore and
 * permanent delete.
 */
using Melrarex.Application.DTO.Common;
using Melrarex.Domain.Entities;

namespace Melrarex.Application.Interfaces.Services.TransactionHistory
{
    public interface ITransactionHistoryService
    {
        /// <summary>
        /// Domain.Entities.Transaction is qualified because the enclosing namespace contains a
        /// Transaction segment that the bare name would resolve to.
        /// </summary>
        Task<EntitySnapshot> CreateSnapshotAsync(Domain.Entities.Transaction transaction);
        Task RecordCreatedAsync(Domain.Entities.Transaction created);
        Task RecordUpdatedAsync(EntitySnapshot before, Domain.Entities.Transaction updated);
        Task RecordDeletedAsync(int transactionId, EntitySnapshot snapshot);
        Task RecordRestoredAsync(int transactionId, EntitySnapshot snapshot);
        Task RecordPermanentDeleteAsync(int transactionId, EntitySnapshot snapshot);
    }
}
