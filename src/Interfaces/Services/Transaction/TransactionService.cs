/*
 * Reads, creates, edits, soft-deletes, restores and permanently removes income and expense
 * transactions, keeping bank account balances and a history log in step with each change. Every
 * write first loads the entity or checks the category, account, member and supplier it refers to.
 * It then stamps audit fields with the tenant's client id. Finally it runs the repository write,
 * any balance adjustment and the history record inside a single RunTransactionAsync call. History
 * snapshots are taken before any field is changed, so they hold the prior state. Every read maps
 * entities to TransactionResponse the same way: MemberId is filled only for an IncomeTransaction
 * and SupplierId only for an ExpenseTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTO.Common;
using Melrarex.Application.DTO.Transaction;
using Melrarex.Application.Interfaces.Services.TransactionHistory;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;
using TransactionEntity = Melrarex.Domain.Entities.Transaction;

namespace Melrarex.Application.Interfaces.Services.Transaction;

public class TransactionService : ITransactionService
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IBankAccountRepository _bankAccountRepository;
    private readonly IMemberRepository _memberRepository;
    private readonly ISupplierRepository _supplierRepository;
    /// <summary>
    /// Supplies the client id used for the CreatedBy, UpdatedBy and DeletedBy stamps; a client id
    /// of 0 is stored as null rather than as 0.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;
    /// <summary>
    /// Wraps each write so that the entity change, the balance adjustment and the history entry are
    /// issued from one RunTransactionAsync callback.
    /// </summary>
    private readonly IDbTransactionRunner _dbTransactionRunner;
    /// <summary>
    /// Receives a before snapshot and a matching Record call for each create, update, delete,
    /// restore and permanent delete.
    /// </summary>
    private readonly ITransactionHistoryService _history;

    public TransactionService(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IBankAccountRepository bankAccountRepository,
        IMemberRepository memberRepository,
        ISupplierRepository supplierRepository,
        ITenantProvider tenantProvider,
        IDbTransactionRunner dbTransactionRunner,
        ITransactionHistoryService history)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _bankAccountRepository = bankAccountRepository;
        _memberRepository = memberRepository;
        _supplierRepository = supplierRepository;
        _tenantProvider = tenantProvider;
        _dbTransactionRunner = dbTransactionRunner;
        _history = history;
    }

    /// <summary>
    /// A missing id throws NotFound here, whereas the delete and restore methods return false for
    /// the same case.
    /// </summary>
    public async Task<TransactionResponse> GetTransactionByIdAsync(int id)
    {
        var transaction = await _transactionRepository.GetByIdAsync(id)
            ?? throw new UserFriendlyException(ErrorType.NotFound);
        return new TransactionResponse
        {
            Id = transaction.Id,
            Type = transaction.Type,
            Amount = transaction.Amount,
            CategoryId = transaction.CategoryId,
            AccountId = transaction.AccountId,
            MemberId = (transaction as IncomeTransaction)?.MemberId,
            SupplierId = (transaction as ExpenseTransaction)?.SupplierId,
            PaymentDate = transaction.PaymentDate,
            PaymentMethod = transaction.PaymentMethod,
            CreatedAt = transaction.CreatedAt,
            CreatedBy = transaction.CreatedBy,
            UpdatedAt = transaction.UpdatedAt,
            UpdatedBy = transaction.UpdatedBy,
            DeletedAt = transaction.DeletedAt,
            DeletedBy = transaction.DeletedBy,
            IsDeleted = transaction.IsDeleted
        };
    }

    public async Task<IEnumerable<TransactionResponse>> GetAllTransactionsAsync()
    {
        var transactions = await _transactionRepository.GetAllAsync();
        // Select is deferred, so the mapping runs each time the caller enumerates the result, not
        // when this method returns.
        return transactions.Select(transaction => new TransactionResponse
        {
            Id = transaction.Id,
            Type = transaction.Type,
            Amount = transaction.Amount,
            CategoryId = transaction.CategoryId,
            AccountId = transaction.AccountId,
            MemberId = (transaction as IncomeTransaction)?.MemberId,
            SupplierId = (transaction as ExpenseTransaction)?.SupplierId,
            PaymentDate = transaction.PaymentDate,
            PaymentMethod = transaction.PaymentMethod,
            CreatedAt = transaction.CreatedAt,
            CreatedBy = transaction.CreatedBy,
            UpdatedAt = transaction.UpdatedAt,
            UpdatedBy = transaction.UpdatedBy,
            DeletedAt = transaction.DeletedAt,
            DeletedBy = transaction.DeletedBy,
            IsDeleted = transaction.IsDeleted
        });
    }

    public async Task<IEnumerable<TransactionResponse>> GetIncomeTransactionsAsync()
    {
        // Filtering by type happens in the repository; the mapping is identical to
        // GetAllTransactionsAsync.
        var transactions = await _transactionRepository.GetByTypeAsync(TransactionType.Income);
        return transactions.Select(transaction => new TransactionResponse
        {
            Id = transaction.Id,
            Type = transaction.Type,
            Amount = transaction.Amount,
            CategoryId = transaction.CategoryId,
            AccountId = transaction.AccountId,
            MemberId = (transaction as IncomeTransaction)?.MemberId,
            SupplierId = (transaction as ExpenseTransaction)?.SupplierId,
            PaymentDate = transaction.PaymentDate,
            PaymentMethod = transaction.PaymentMethod,
            CreatedAt = transaction.CreatedAt,
            CreatedBy = transaction.CreatedBy,
            UpdatedAt = transaction.UpdatedAt,
            UpdatedBy = transaction.UpdatedBy,
            DeletedAt = transaction.DeletedAt,
            DeletedBy = transaction.DeletedBy,
            IsDeleted = transaction.IsDeleted
        });
    }

    public async Task<IEnumerable<TransactionResponse>> GetExpenseTransactionsAsync()
    {
        var transactions = await _transactionRepository.GetByTypeAsync(TransactionType.Expense);
        return transactions.Select(transaction => new TransactionResponse
        {
            Id = transaction.Id,
            Type = transaction.Type,
            Amount = transaction.Amount,
            CategoryId = transaction.CategoryId,
            AccountId = transaction.AccountId,
            MemberId = (transaction as IncomeTransaction)?.MemberId,
            SupplierId = (transaction as ExpenseTransaction)?.SupplierId,
            PaymentDate = transaction.PaymentDate,
            PaymentMethod = transaction.PaymentMethod,
            CreatedAt = transaction.CreatedAt,
            CreatedBy = transaction.CreatedBy,
            UpdatedAt = transaction.UpdatedAt,
            UpdatedBy = transaction.UpdatedBy,
            DeletedAt = transaction.DeletedAt,
            DeletedBy = transaction.DeletedBy,
            IsDeleted = transaction.IsDeleted
        });
    }

    public async Task<IEnumerable<TransactionResponse>> GetDeletedTransactionsAsync()
    {
        // Lists soft-deleted entries, which are the only ones PermanentDeleteTransactionAsync
        // accepts.
        var transactions = await _transactionRepository.GetDeletedAsync();
        return transactions.Select(transaction => new TransactionResponse
        {
            Id = transaction.Id,
            Type = transaction.Type,
            Amount = transaction.Amount,
            CategoryId = transaction.CategoryId,
            AccountId = transaction.AccountId,
            MemberId = (transaction as IncomeTransaction)?.MemberId,
            SupplierId = (transaction as ExpenseTransaction)?.SupplierId,
            PaymentDate = transaction.PaymentDate,
            PaymentMethod = transaction.PaymentMethod,
            CreatedAt = transaction.CreatedAt,
            CreatedBy = transaction.CreatedBy,
            UpdatedAt = transaction.UpdatedAt,
            UpdatedBy = transaction.UpdatedBy,
            DeletedAt = transaction.DeletedAt,
            DeletedBy = transaction.DeletedBy,
            IsDeleted = transaction.IsDeleted
        });
    }

    public async Task<TransactionResponse> CreateTransactionAsync(TransactionCreateRequest request)
    {
        // A soft-deleted category is treated exactly like a missing one and gets the same message,
        // so callers cannot tell the two apart.
        var category = await _categoryRepository.GetByIdAsync(request.CategoryId)
            ?? throw new UserFriendlyException(ErrorType.NotFound, "Categoria não encontrada.");
        if (category.IsDeleted)
            throw new UserFriendlyException(ErrorType.NotFound, "Categoria não encontrada.");

        // An Income category demands an Income transaction, and any other category type demands
        // Expense. For example, an Income category with a request of type Expense throws Conflict.
        var expectedType = category.Type == CategoryType.Income ? TransactionType.Income : TransactionType.Expense;
        if (request.Type != expectedType)
            throw new UserFriendlyException(ErrorType.Conflict, "Transação com tipo diferente da categoria.");

        // The account is checked before the type-specific member or supplier checks, so a bad
        // account is reported first.
        await ValidateAccountAsync(request.AccountId);

        TransactionEntity transaction;
        switch (request.Type)
        {
            case TransactionType.Income:
                // A member is optional on income; when one is given it must exist and must not be
                // soft-deleted.
                if (request.MemberId.HasValue)
                    await ValidateMemberAsync(request.MemberId.Value);
                transaction = new IncomeTransaction { MemberId = request.MemberId };
                break;
            case TransactionType.Expense:
                // An expense cannot be created without a supplier, and the absence throws
                // ValidationFailed before any supplier lookup.
                if (!request.SupplierId.HasValue)
                    throw new UserFriendlyException(ErrorType.ValidationFailed);
                await ValidateSupplierAsync(request.SupplierId.Value);
                transaction = new ExpenseTransaction { SupplierId = request.SupplierId.Value };
                break;
            default:
                // Any request type other than Income or Expense ends here, although the category
                // check above has usually rejected it already.
                throw new UserFriendlyException(ErrorType.Conflict);
        }
        var clientId = _tenantProvider.GetClientId();
        transaction.Type = request.Type;
        // The amount is checked only after all lookups, so a request with both a bad category and
        // an amount of 0 reports the category error. Zero and negative amounts throw InvalidValue.
        if (request.Amount <= 0)
            throw new UserFriendlyException(ErrorType.InvalidValue);
        transaction.Amount = request.Amount;
        transaction.CategoryId = request.CategoryId;
        transaction.AccountId = request.AccountId;
        transaction.PaymentDate = request.PaymentDate;
        transaction.PaymentMethod = request.PaymentMethod;
        transaction.CreatedAt = DateTime.UtcNow;
        transaction.CreatedBy = clientId != 0 ? clientId : null;
        transaction.IsDeleted = false;
        // The balance moves by the entity's own BalanceChange, which is the same value that
        // DeleteTransactionAsync later subtracts and RestoreTransactionAsync adds back.
        var created = await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _transactionRepository.CreateAsync(transaction);
            await _bankAccountRepository.AdjustBalanceAsync(transaction.AccountId, transaction.BalanceChange);
            await _history.RecordCreatedAsync(transaction);
            return transaction;
        });
        // The response is built from the entity returned by the runner, which is the same instance
        // that was passed to CreateAsync.
        return new TransactionResponse
        {
            Id = created.Id,
            Type = created.Type,
            Amount = created.Amount,
            CategoryId = created.CategoryId,
            AccountId = created.AccountId,
            MemberId = (created as IncomeTransaction)?.MemberId,
            SupplierId = (created as ExpenseTransaction)?.SupplierId,
            PaymentDate = created.PaymentDate,
            PaymentMethod = created.PaymentMethod,
            CreatedAt = created.CreatedAt,
            CreatedBy = created.CreatedBy,
            UpdatedAt = created.UpdatedAt,
            UpdatedBy = created.UpdatedBy,
            DeletedAt = created.DeletedAt,
            DeletedBy = created.DeletedBy,
            IsDeleted = created.IsDeleted
        };
    }

    public async Task<TransactionResponse> UpdateTransactionAsync(int id, TransactionUpdateRequest request)
    {
        var transaction = await _transactionRepository.GetByIdAsync(id)
            ?? throw new UserFriendlyException(ErrorType.NotFound);
        // The old amount and account must be captured before any field changes, because the
        // balance logic inside the runner compares them with the new values.
        var previousAmount = transaction.Amount;
        var previousAccountId = transaction.AccountId;
        // The snapshot is taken before mutation so that RecordUpdatedAsync gets the true before
        // state alongside the edited entity.
        var before = await _history.CreateSnapshotAsync(transaction);

        // The category is reloaded only when it actually changes. The transaction's Type is never
        // changed by an update, so the new category must match the existing type or the method
        // throws Conflict.
        if (request.CategoryId.HasValue && request.CategoryId.Value != transaction.CategoryId)
        {
            var category = await _categoryRepository.GetByIdAsync(request.CategoryId.Value)
                ?? throw new UserFriendlyException(ErrorType.NotFound, "Categoria não encontrada.");
            if (category.IsDeleted)
                throw new UserFriendlyException(ErrorType.NotFound, "Categoria não encontrada.");
            var expectedType = category.Type == CategoryType.Income ? TransactionType.Income : TransactionType.Expense;
            if (transaction.Type != expectedType)
                throw new UserFriendlyException(ErrorType.Conflict);
            transaction.CategoryId = request.CategoryId.Value;
        }
        // An absent Amount leaves the value unchanged; a present value must be above 0, just as on
        // create.
        if (request.Amount.HasValue)
        {
            if (request.Amount.Value <= 0)
                throw new UserFriendlyException(ErrorType.InvalidValue);
            transaction.Amount = request.Amount.Value;
        }
        // Sending the current account id skips validation, so an update still succeeds when that
        // account has since been soft-deleted.
        if (request.AccountId.HasValue && request.AccountId.Value != transaction.AccountId)
        {
            await ValidateAccountAsync(request.AccountId.Value);
            transaction.AccountId = request.AccountId.Value;
        }
        if (request.PaymentDate.HasValue)
            transaction.PaymentDate = request.PaymentDate;
        if (request.PaymentMethod.HasValue)
            transaction.PaymentMethod = request.PaymentMethod.Value;
        // A MemberId sent for an expense, or a SupplierId sent for an income, is silently ignored.
        // Neither id can be cleared here, because only present values are assigned. The member or
        // supplier is validated even when the id is unchanged.
        if (request.MemberId.HasValue && transaction is IncomeTransaction incomeTransaction)
        {
            await ValidateMemberAsync(request.MemberId.Value);
            incomeTransaction.MemberId = request.MemberId.Value;
        }
        if (request.SupplierId.HasValue && transaction is ExpenseTransaction expenseTransaction)
        {
            await ValidateSupplierAsync(request.SupplierId.Value);
            expenseTransaction.SupplierId = request.SupplierId.Value;
        }

        // UpdatedAt and UpdatedBy are stamped even when the request changes no field.
        var clientId = _tenantProvider.GetClientId();
        transaction.UpdatedAt = DateTime.UtcNow;
        transaction.UpdatedBy = clientId != 0 ? clientId : null;
        var updated = await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _transactionRepository.UpdateAsync(transaction);

            // A soft-deleted entry has no effect on any balance until it is restored, so it is
            // left out here.
            // A move to another account is handled first, and it also covers an amount changed at
            // the same time: the old effect, computed from the previous amount, is taken off the
            // old account and the full new effect is put on the new one. For example, an income of
            // 100 moved to another account and raised to 150 gives -100 on the old account and
            // +150 on the new one.
            if (!transaction.IsDeleted && previousAccountId != transaction.AccountId)
            {
                // The previous effect is recomputed from the stored type and the old amount,
                // because the entity now carries the new amount.
                var previousBalanceChange = TransactionEntity.CalculateBalanceChange(transaction.Type, previousAmount);
                await _bankAccountRepository.AdjustBalanceAsync(previousAccountId, -previousBalanceChange);
                await _bankAccountRepository.AdjustBalanceAsync(transaction.AccountId, transaction.BalanceChange);
            }
            else if (!transaction.IsDeleted && previousAmount != transaction.Amount)
            {
                // On the same account only the difference is applied. For example, an income
                // raised from 100 to 150 gives a delta of +50. When neither the account nor the
                // amount changed, no balance write happens at all.
                var previousBalanceChange = TransactionEntity.CalculateBalanceChange(transaction.Type, previousAmount);
                var delta = transaction.BalanceChange - previousBalanceChange;
                await _bankAccountRepository.AdjustBalanceAsync(transaction.AccountId, delta);
            }
            await _history.RecordUpdatedAsync(before, transaction);
            return transaction;
        });
        return new TransactionResponse
        {
            Id = updated.Id,
            Type = updated.Type,
            Amount = updated.Amount,
            CategoryId = updated.CategoryId,
            AccountId = updated.AccountId,
            MemberId = (updated as IncomeTransaction)?.MemberId,
            SupplierId = (updated as ExpenseTransaction)?.SupplierId,
            PaymentDate = updated.PaymentDate,
            PaymentMethod = updated.PaymentMethod,
            CreatedAt = updated.CreatedAt,
            CreatedBy = updated.CreatedBy,
            UpdatedAt = updated.UpdatedAt,
            UpdatedBy = updated.UpdatedBy,
            DeletedAt = updated.DeletedAt,
            DeletedBy = updated.DeletedBy,
            IsDeleted = updated.IsDeleted
        };
    }

    public async Task<bool> DeleteTransactionAsync(int id)
    {
        // A missing id and an already-deleted entry both return false. A repeated delete therefore
        // never subtracts the balance effect twice.
        var transaction = await _transactionRepository.GetByIdAsync(id);
        if (transaction == null)
            return false;
        if (transaction.IsDeleted)
            return false;

        // The snapshot is taken before the delete flags are set, so history keeps the live state.
        var snapshot = await _history.CreateSnapshotAsync(transaction);
        var clientId = _tenantProvider.GetClientId();
        transaction.IsDeleted = true;
        transaction.DeletedAt = DateTime.UtcNow;
        transaction.DeletedBy = clientId != 0 ? clientId : null;
        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _transactionRepository.UpdateAsync(transaction);
            // The effect the transaction added on create or update is reversed. While deleted, the
            // entry is then excluded from balance handling in UpdateTransactionAsync.
            await _bankAccountRepository.AdjustBalanceAsync(transaction.AccountId, -transaction.BalanceChange);
            await _history.RecordDeletedAsync(transaction.Id, snapshot);
        });
        return true;
    }

    public async Task<bool> RestoreTransactionAsync(int id)
    {
        var transaction = await _transactionRepository.GetByIdAsync(id);
        if (transaction == null)
            return false;
        // Restoring a live entry returns false, which keeps the balance effect from being applied
        // twice.
        if (!transaction.IsDeleted)
            return false;

        var snapshot = await _history.CreateSnapshotAsync(transaction);
        var clientId = _tenantProvider.GetClientId();
        // Clearing the delete stamps and setting the update stamps marks the restore as an edit in
        // the audit fields.
        transaction.IsDeleted = false;
        transaction.DeletedAt = null;
        transaction.DeletedBy = null;
        transaction.UpdatedAt = DateTime.UtcNow;
        transaction.UpdatedBy = clientId != 0 ? clientId : null;
        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _transactionRepository.UpdateAsync(transaction);
            // The effect removed by DeleteTransactionAsync is applied again, using the amount and
            // account the entity holds now.
            await _bankAccountRepository.AdjustBalanceAsync(transaction.AccountId, transaction.BalanceChange);
            await _history.RecordRestoredAsync(transaction.Id, snapshot);
        });
        return true;
    }

    public async Task<bool> PermanentDeleteTransactionAsync(int id)
    {
        var transaction = await _transactionRepository.GetByIdAsync(id);
        if (transaction == null)
            return false;
        // Unlike a missing id, which returns false, a live entry throws Conflict, so an entry must
        // be soft-deleted before it can be removed for good.
        if (!transaction.IsDeleted)
            throw new UserFriendlyException(ErrorType.Conflict);

        var snapshot = await _history.CreateSnapshotAsync(transaction);

        // No balance adjustment is made here, because only soft-deleted entries reach this point
        // and their effect was already taken off when they were deleted.
        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _transactionRepository.DeleteAsync(id);
            await _history.RecordPermanentDeleteAsync(id, snapshot);
        });
        return true;
    }

    /// <summary>
    /// A null account and a soft-deleted account both throw the same NotFound message; the member
    /// and supplier checks below follow the same rule.
    /// </summary>
    private async Task ValidateAccountAsync(int accountId)
    {
        var account = await _bankAccountRepository.GetByIdAsync(accountId);
        if (account == null || account.IsDeleted)
            throw new UserFriendlyException(ErrorType.NotFound, "Conta bancária não encontrada.");
    }

    private async Task ValidateMemberAsync(int memberId)
    {
        var member = await _memberRepository.GetByIdAsync(memberId);
        if (member == null || member.IsDeleted)
            throw new UserFriendlyException(ErrorType.NotFound, "Membro não encontrado.");
    }

    private async Task ValidateSupplierAsync(int supplierId)
    {
        var supplier = await _supplierRepository.GetByIdAsync(supplierId);
        if (supplier == null || supplier.IsDeleted)
            throw new UserFriendlyException(ErrorType.NotFound, "Fornecedor não encontrado.");
    }
}
