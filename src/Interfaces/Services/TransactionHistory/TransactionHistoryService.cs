/*
 * Turns transactions into field snapshots and records them as client events for create, update,
 * delete, restore and permanent delete. CreateSnapshotAsync resolves display names for category,
 * account, member and supplier, taking them from loaded navigation properties or fetching them
 * through the repositories. The Record methods wrap those snapshots in event payloads. Updates are
 * compared on a fixed list of keys, and an update with no difference in those keys records
 * nothing. Delete, restore and permanent delete use a snapshot the caller took before the change.
 */
using Melrarex.Application.DTO.Common;
using Melrarex.Application.Interfaces.Services.ClientEvent;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Interfaces.Services.TransactionHistory;

public class TransactionHistoryService : ITransactionHistoryService
{
    /// <summary>
    /// Only these keys decide whether an update is recorded. Type and the name fields are stored
    /// but not compared, so a renamed category on its own produces no event.
    /// </summary>
    private static readonly string[] FieldsToCompare =
    [
        "amount", "categoryId", "accountId", "memberId", "supplierId",
        "paymentDate", "paymentMethod"
    ];

    private readonly IClientEventService _clientEventService;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IBankAccountRepository _bankAccountRepository;
    private readonly IMemberRepository _memberRepository;
    private readonly ISupplierRepository _supplierRepository;

    public TransactionHistoryService(
        IClientEventService clientEventService,
        ICategoryRepository categoryRepository,
        IBankAccountRepository bankAccountRepository,
        IMemberRepository memberRepository,
        ISupplierRepository supplierRepository)
    {
        _clientEventService = clientEventService;
        _categoryRepository = categoryRepository;
        _bankAccountRepository = bankAccountRepository;
        _memberRepository = memberRepository;
        _supplierRepository = supplierRepository;
    }

    public async Task<EntitySnapshot> CreateSnapshotAsync(Domain.Entities.Transaction transaction)
    {
        // A loaded navigation is used only when its Id matches the foreign key. For example, if
        // CategoryId changed from 3 to 5 while Category still holds 3, the name is fetched for 5.
        // A category that cannot be found gives a null name.
        var categoryName = transaction.Category?.Id == transaction.CategoryId
            ? transaction.Category.Name
            : (await _categoryRepository.GetByIdAsync(transaction.CategoryId))?.Name;

        var accountName = transaction.Account?.Id == transaction.AccountId
            ? transaction.Account.Name
            : (await _bankAccountRepository.GetByIdAsync(transaction.AccountId))?.Name;

        // SpecifyKind relabels the date as UTC without shifting its clock value, so every snapshot
        // stores dates with the same kind.
        DateTime? normalizedPaymentDate = transaction.PaymentDate.HasValue
            ? DateTime.SpecifyKind(transaction.PaymentDate.Value, DateTimeKind.Utc)
            : null;

        var fields = new Dictionary<string, object?>
        {
            ["type"] = transaction.Type.ToString(),
            ["amount"] = transaction.Amount,
            ["categoryId"] = transaction.CategoryId,
            ["categoryName"] = categoryName,
            ["accountId"] = transaction.AccountId,
            ["accountName"] = accountName,
            ["paymentMethod"] = transaction.PaymentMethod.ToString(),
            ["paymentDate"] = normalizedPaymentDate
        };

        // Member keys are added only for income and supplier keys only for expense. Because
        // GetFieldValue returns null for absent keys, two expense snapshots both compare memberId
        // as null and report no change for it.
        if (transaction is IncomeTransaction income)
        {
            string? memberName = null;
            // A null MemberId skips the lookup and stores both memberId and memberName as null.
            if (income.MemberId.HasValue)
            {
                memberName = income.Member?.Id == income.MemberId
                    ? income.Member.Name
                    : (await _memberRepository.GetByIdAsync(income.MemberId.Value))?.Name;
            }
            fields["memberId"] = income.MemberId;
            fields["memberName"] = memberName;
        }

        if (transaction is ExpenseTransaction expense)
        {
            fields["supplierId"] = expense.SupplierId;
            fields["supplierName"] = expense.Supplier?.Id == expense.SupplierId
                ? expense.Supplier.Name
                : (await _supplierRepository.GetByIdAsync(expense.SupplierId))?.Name;
        }

        return new EntitySnapshot(fields);
    }

    public async Task RecordCreatedAsync(Domain.Entities.Transaction created)
    {
        var snapshot = await CreateSnapshotAsync(created);
        await _clientEventService.RegisterAsync(
            ClientEventType.TransactionCreated,
            EventEntityType.Transaction,
            created.Id,
            new { After = snapshot.Fields });
    }

    public async Task RecordUpdatedAsync(EntitySnapshot before, Domain.Entities.Transaction updated)
    {
        // The after snapshot is rebuilt from the saved entity, so the caller's before snapshot
        // must be taken before the entity is mutated.
        var after = await CreateSnapshotAsync(updated);
        var changedFields = GetChangedFields(before, after);

        // Evento técnico diante de atualização sem alteração relevante da entidade rastreada
        if (changedFields.Count == 0)
            return;

        await _clientEventService.RegisterAsync(
            ClientEventType.TransactionUpdated,
            EventEntityType.Transaction,
            updated.Id,
            new
            {
                Before = before.Fields,
                After = after.Fields,
                ChangedFields = changedFields
            });
    }

    public async Task RecordDeletedAsync(int transactionId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.TransactionDeleted,
            EventEntityType.Transaction,
            transactionId,
            new { Snapshot = snapshot.Fields });
    }

    public async Task RecordRestoredAsync(int transactionId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.TransactionRestored,
            EventEntityType.Transaction,
            transactionId,
            new { Snapshot = snapshot.Fields });
    }

    public async Task RecordPermanentDeleteAsync(int transactionId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.TransactionPermanentlyDeleted,
            EventEntityType.Transaction,
            transactionId,
            new { Snapshot = snapshot.Fields });
    }

    private static List<string> GetChangedFields(EntitySnapshot before, EntitySnapshot after)
    {
        var changed = new List<string>();

        foreach (var field in FieldsToCompare)
        {
            var beforeValue = GetFieldValue(before, field);
            var afterValue = GetFieldValue(after, field);

            // object.Equals compares the boxed values: decimal 10.0 and 10.00 count as equal, and
            // two null dates count as unchanged. Changed keys keep the order of FieldsToCompare.
            if (!Equals(beforeValue, afterValue))
                changed.Add(field);
        }

        return changed;
    }

    private static object? GetFieldValue(EntitySnapshot snapshot, string field)
    {
        return snapshot.Fields.TryGetValue(field, out var value) ? value : null;
    }
}
