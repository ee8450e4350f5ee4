/*
 * Records a bank account's lifecycle in the client event log through
 * IClientEventService.RegisterAsync, tagged with the account id and a matching event type. The
 * state is kept as an EntitySnapshot of the account's name, type, number, agency, bank, balance
 * and status. To record an update, callers call CreateSnapshotAsync before changing the account
 * and pass that snapshot to RecordUpdatedAsync. That method snapshots the updated account, diffs
 * the two and writes no event when no compared field changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrarex.Application.DTO.Common;
using Melrarex.Application.Interfaces.Services.ClientEvent;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.Interfaces.Services.BankAccountHistory;

public class BankAccountHistoryService : IBankAccountHistoryService
{
    private readonly IClientEventService _clientEventService;
    /// <summary>
    /// These are the keys diffed on update; "type" is stored in snapshots but left out here, so a
    /// change of type alone produces no update event.
    /// </summary>
    private static readonly string[] FieldsToCompare = new[] { "name", "accountNumber", "agency", "bank", "balance", "status" };

    public BankAccountHistoryService(IClientEventService clientEventService)
    {
        _clientEventService = clientEventService;
    }

    /// <summary>
    /// Completes synchronously through Task.FromResult, building a new dictionary on each call, so
    /// a snapshot taken before an update keeps the old values after the entity is edited.
    /// </summary>
    public Task<EntitySnapshot> CreateSnapshotAsync(Domain.Entities.BankAccount bankAccount)
    {
        var fields = new Dictionary<string, object?>
        {
            ["name"] = bankAccount.Name,
            ["type"] = bankAccount.Type.ToString(),
            ["accountNumber"] = bankAccount.AccountNumber,
            ["agency"] = bankAccount.Agency,
            ["bank"] = bankAccount.Bank,
            ["balance"] = bankAccount.Balance,
            ["status"] = bankAccount.Status
        };

        return Task.FromResult(new EntitySnapshot(fields));
    }

    public async Task RecordCreatedAsync(Domain.Entities.BankAccount created)
    {
        var after = await CreateSnapshotAsync(created);
        await _clientEventService.RegisterAsync(
            ClientEventType.BankAccountCreated,
            EventEntityType.BankAccount,
            created.Id,
            data: new { after = after.Fields }
        );
    }

    public async Task RecordUpdatedAsync(EntitySnapshot before, Domain.Entities.BankAccount updated)
    {
        var after = await CreateSnapshotAsync(updated);
        var changedFields = GetChangedFields(before, after);
        // For example, a balance of 100 before and 150 after, with all other fields equal, gives
        // ["balance"]; an empty list means no event is written.
        if (changedFields.Count == 0)
            return;

        await _clientEventService.RegisterAsync(
            ClientEventType.BankAccountUpdated,
            EventEntityType.BankAccount,
            updated.Id,
            data: new { before = before.Fields, after = after.Fields, changedFields }
        );
    }

    /// <summary>
    /// The deleted, restored and permanent-delete records log the snapshot exactly as passed in,
    /// without diffing, so the caller chooses which state it shows.
    /// </summary>
    public async Task RecordDeletedAsync(int bankAccountId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.BankAccountDeleted,
            EventEntityType.BankAccount,
            bankAccountId,
            data: new { snapshot = snapshot.Fields }
        );
    }

    public async Task RecordRestoredAsync(int bankAccountId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.BankAccountRestored,
            EventEntityType.BankAccount,
            bankAccountId,
            data: new { snapshot = snapshot.Fields }
        );
    }

    public async Task RecordPermanentDeleteAsync(int bankAccountId, EntitySnapshot snapshot)
    {
        await _clientEventService.RegisterAsync(
            ClientEventType.BankAccountPermanentDeleted,
            EventEntityType.BankAccount,
            bankAccountId,
            data: new { snapshot = snapshot.Fields }
        );
    }

    /// <summary>
    /// Compares each listed key with object.Equals, which compares boxed values, so decimals 10.0
    /// and 10.00 count as equal.
    /// </summary>
    private static List<string> GetChangedFields(EntitySnapshot before, EntitySnapshot after)
    {
        var changedFields = new List<string>();
        foreach (var field in FieldsToCompare)
        {
            var beforeValue = GetFieldValue(before, field);
            var afterValue = GetFieldValue(after, field);
            if (!Equals(beforeValue, afterValue))
                changedFields.Add(field);
        }
        return changedFields;
    }

    /// <summary>
    /// Returns null for an absent key, so a key missing on one side and null on the other compares
    /// as unchanged.
    /// </summary>
    private static object? GetFieldValue(EntitySnapshot snapshot, string field)
    {
        return snapshot.Fields.TryGetValue(field, out var value) ? value : null;
    }
}
