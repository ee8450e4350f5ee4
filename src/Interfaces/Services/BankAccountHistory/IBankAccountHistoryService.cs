/*
 * Declares history recording for bank accounts. CreateSnapshotAsync captures an EntitySnapshot of
 * an account. The record methods take the created account, a before-snapshot with the updated
 * account, or an id with a snapshot.
 */
using Melrarex.Application.DTO.Common;
using Melrarex.Domain.Entities;

namespace Melrarex.Application.Interfaces.Services.BankAccountHistory
{
    public interface IBankAccountHistoryService
    {
        /// <summary>
        /// The type is qualified as Domain.Entities.BankAccount because, inside this namespace, the
        /// bare name BankAccount would resolve to the enclosing namespace.
        /// </summary>
        Task<EntitySnapshot> CreateSnapshotAsync(Domain.Entities.BankAccount bankAccount);
        Task RecordCreatedAsync(Domain.Entities.BankAccount created);
        /// <summary>
        /// Only the updated entity is passed here, so the before state must be captured with
        /// CreateSnapshotAsync before the account is changed.
        /// </summary>
        Task RecordUpdatedAsync(EntitySnapshot before, Domain.Entities.BankAccount updated);
        Task RecordDeletedAsync(int bankAccountId, EntitySnapshot snapshot);
        Task RecordRestoredAsync(int bankAccountId, EntitySnapshot snapshot);
        Task RecordPermanentDeleteAsync(int bankAccountId, EntitySnapshot snapshot);
    }
}
