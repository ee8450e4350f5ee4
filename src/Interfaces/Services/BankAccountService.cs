/*
 * Manages bank accounts: it validates and builds new accounts, maps entities to
 * BankAccountResponse, and applies edits, status toggles, soft deletes, restores and hard deletes.
 * Every write is wrapped in one RunTransactionAsync call together with the matching _history call,
 * so the account change and its history record go through the same runner. Each "before" snapshot
 * is taken before the entity is changed in memory, because the object loaded from the repository
 * is mutated in place. Both delete paths first refuse an account that still has transactions.
 */
using Melrarex.Application.DTO.BankAccount;
using Melrarex.Application.Interfaces.Services.BankAccount;
using Melrarex.Application.Interfaces.Services.BankAccountHistory;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Interfaces.Services;

public class BankAccountService : IBankAccountService
{
    private readonly IBankAccountRepository _bankAccountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IDbTransactionRunner _dbTransactionRunner;
    private readonly IBankAccountHistoryService _history;

    public BankAccountService(
        IBankAccountRepository bankAccountRepository,
        ITransactionRepository transactionRepository,
        IDbTransactionRunner dbTransactionRunner,
        IBankAccountHistoryService history)
    {
        _bankAccountRepository = bankAccountRepository;
        _transactionRepository = transactionRepository;
        _dbTransactionRunner = dbTransactionRunner;
        _history = history;
    }

    public async Task<BankAccountResponse> CreateBankAccountAsync(BankAccountCreateRequest request)
    {
        // Any account type is rejected when its name is blank. A plain Exception is thrown whose
        // message is the InvalidRequest enum name.
        if (string.IsNullOrWhiteSpace(request.Name))
            throw new Exception(ErrorType.InvalidRequest.ToString());

        // Checking and savings accounts also need a non-blank account number, agency and bank.
        // Every other type needs only the name.
        if ((request.Type == AccountType.CheckingAccount || request.Type == AccountType.SavingsAccount)
            && (string.IsNullOrWhiteSpace(request.AccountNumber)
                || string.IsNullOrWhiteSpace(request.Agency)
                || string.IsNullOrWhiteSpace(request.Bank)))
            throw new Exception(ErrorType.InvalidRequest.ToString());

        // Cash accounts always get empty bank details, even if the request supplied them. For
        // other types, a null detail is stored as an empty string.
        bool isCash = request.Type == AccountType.Cash;

        // A missing InitialBalance starts the account at 0. New accounts always start active and
        // not deleted.
        var bankAccount = new Domain.Entities.BankAccount
        {
            Name           = request.Name,
            Type           = request.Type,
            AccountNumber  = isCash ? string.Empty : request.AccountNumber ?? string.Empty,
            Agency         = isCash ? string.Empty : request.Agency ?? string.Empty,
            Bank           = isCash ? string.Empty : request.Bank ?? string.Empty,
            Balance        = request.InitialBalance ?? 0m,
            Status         = true,
            IsDeleted      = false
        };

        // RecordCreatedAsync receives the entity returned by CreateAsync rather than the unsaved
        // object built above. The response is then built from that returned entity.
        var created = await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            var account = await _bankAccountRepository.CreateAsync(bankAccount);
            await _history.RecordCreatedAsync(account);
            return account;
        });

        return new BankAccountResponse
        {
            Id            = created.Id,
            Name          = created.Name,
            AccountNumber = created.AccountNumber,
            Agency        = created.Agency,
            Bank          = created.Bank,
            Type          = created.Type,
            Balance       = created.Balance,
            Status        = created.Status
        };
    }

    public async Task<List<BankAccountResponse>> GetAllBankAccountsAsync()
    {
        var bankAccounts = await _bankAccountRepository.GetAllAsync();
        // The same eight-field mapping is repeated in every method that returns
        // BankAccountResponse, so a new response field must be added in each copy.
        return bankAccounts.Select(b => new BankAccountResponse
        {
            Id = b.Id,
            Name = b.Name,
            AccountNumber = b.AccountNumber,
            Agency = b.Agency,
            Bank = b.Bank,
            Type = b.Type,
            Balance = b.Balance,
            Status = b.Status
        }).ToList();
    }

    public async Task<List<BankAccountResponse>> GetDeletedBankAccountsAsync()
    {
        var bankAccounts = await _bankAccountRepository.GetDeletedAsync();
        return bankAccounts.Select(b => new BankAccountResponse
        {
            Id = b.Id,
            Name = b.Name,
            AccountNumber = b.AccountNumber,
            Agency = b.Agency,
            Bank = b.Bank,
            Type = b.Type,
            Balance = b.Balance,
            Status = b.Status
        }).ToList();
    }

    public async Task<BankAccountResponse> GetBankAccountByIdAsync(int id)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        // A missing id surfaces here as an Exception with the InvalidParameter name. ChangeStatus,
        // Restore and the delete methods return false instead.
        if (bankAccount == null)
            throw new Exception(ErrorType.InvalidParameter.ToString());

        return new BankAccountResponse
        {
            Id = bankAccount.Id,
            Name = bankAccount.Name,
            AccountNumber = bankAccount.AccountNumber,
            Agency = bankAccount.Agency,
            Bank = bankAccount.Bank,
            Type = bankAccount.Type,
            Balance = bankAccount.Balance,
            Status = bankAccount.Status
        };
    }

    public async Task<BankAccountResponse> UpdateBankAccountAsync(int id, BankAccountUpdateRequest request)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        if (bankAccount == null)
            throw new Exception(ErrorType.InvalidParameter.ToString());

        // The snapshot must come before any assignment below, because bankAccount is the very
        // object being changed. Taking it later would make the before and after states identical.
        var before = await _history.CreateSnapshotAsync(bankAccount);

        // A null or whitespace Name keeps the current name. The three bank fields use ?? instead,
        // so only null keeps the old value and an empty string clears it; for example, Agency = ""
        // overwrites a stored agency.
        bankAccount.Name = !string.IsNullOrWhiteSpace(request.Name) ? request.Name : bankAccount.Name;

        // Cash accounts ignore bank-detail changes entirely, and Type is never changed by an
        // update.
        if (bankAccount.Type != AccountType.Cash)
        {
            bankAccount.AccountNumber = request.AccountNumber ?? bankAccount.AccountNumber;
            bankAccount.Agency        = request.Agency        ?? bankAccount.Agency;
            bankAccount.Bank          = request.Bank          ?? bankAccount.Bank;
        }

        var updated = await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            var account = await _bankAccountRepository.UpdateAsync(bankAccount);
            await _history.RecordUpdatedAsync(before, account);
            return account;
        });

        return new BankAccountResponse
        {
            Id = updated.Id,
            Name = updated.Name,
            AccountNumber = updated.AccountNumber,
            Agency = updated.Agency,
            Bank = updated.Bank,
            Type = updated.Type,
            Balance = updated.Balance,
            Status = updated.Status
        };
    }

    /// <summary>
    /// Flips Status on each call, so two calls bring back the original value. The change is
    /// recorded as an ordinary update with a before snapshot.
    /// </summary>
    public async Task<bool> ChangeStatusAsync(int id)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        if (bankAccount == null) return false;

        var before = await _history.CreateSnapshotAsync(bankAccount);
        bankAccount.Status = !bankAccount.Status;

        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            var account = await _bankAccountRepository.UpdateAsync(bankAccount);
            await _history.RecordUpdatedAsync(before, account);
        });

        return true;
    }

    public async Task<bool> RestoreBankAccountAsync(int id)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        if (bankAccount == null) return false;

        // Unlike the update paths, the whole snapshot is handed to RecordRestoredAsync and is not
        // compared with the saved entity.
        var snapshot = await _history.CreateSnapshotAsync(bankAccount);
        bankAccount.IsDeleted = false;

        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _bankAccountRepository.UpdateAsync(bankAccount);
            await _history.RecordRestoredAsync(bankAccount.Id, snapshot);
        });

        return true;
    }

    public async Task<bool> DeleteBankAccountAsync(int id)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        if (bankAccount == null) return false;

        // The in-use check runs before any snapshot or write. An account referenced by
        // transactions is left unchanged, and the caller gets a UserFriendlyException carrying
        // AccountInUse.
        if (await _transactionRepository.ExistsByAccountAsync(id))
            throw new UserFriendlyException(ErrorType.AccountInUse);

        var snapshot = await _history.CreateSnapshotAsync(bankAccount);
        // This is a soft delete: only IsDeleted is set and the row is kept, which is what
        // RestoreBankAccountAsync reverses.
        bankAccount.IsDeleted = true;

        await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _bankAccountRepository.UpdateAsync(bankAccount);
            await _history.RecordDeletedAsync(bankAccount.Id, snapshot);
        });

        return true;
    }

    public async Task<bool> PermanentDeleteBankAccountAsync(int id)
    {
        var bankAccount = await _bankAccountRepository.GetByIdAsync(id);
        if (bankAccount == null) return false;

        if (await _transactionRepository.ExistsByAccountAsync(id))
            throw new UserFriendlyException(ErrorType.AccountInUse);

        // The snapshot is captured before DeleteAsync so the history keeps the account's last
        // state. The method returns whatever DeleteAsync reports.
        var snapshot = await _history.CreateSnapshotAsync(bankAccount);

        return await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            var deleted = await _bankAccountRepository.DeleteAsync(id);
            await _history.RecordPermanentDeleteAsync(id, snapshot);
            return deleted;
        });
    }
}
