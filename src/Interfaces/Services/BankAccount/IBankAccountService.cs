/*
 * Declares bank account management: list, get by id and list deleted, create and update from
 * request objects, plus id-based status change, restore, delete and permanent delete returning a
 * bool.
 */
using Melrarex.Application.DTO.BankAccount;

namespace Melrarex.Application.Interfaces.Services.BankAccount
{
    public interface IBankAccountService
    {
        Task<List<BankAccountResponse>> GetAllBankAccountsAsync();
        Task<BankAccountResponse> GetBankAccountByIdAsync(int id);
        Task<List<BankAccountResponse>> GetDeletedBankAccountsAsync();
        Task<BankAccountResponse> CreateBankAccountAsync(BankAccountCreateRequest request);
        /// <summary>
        /// The id is a separate argument next to the request, unlike the member and user updates,
        /// where the request comes alone.
        /// </summary>
        Task<BankAccountResponse> UpdateBankAccountAsync(int id, BankAccountUpdateRequest request);
        Task<bool> ChangeStatusAsync(int id);
        Task<bool> RestoreBankAccountAsync(int id);
        Task<bool> DeleteBankAccountAsync(int id);
        Task<bool> PermanentDeleteBankAccountAsync(int id);
    }
}
