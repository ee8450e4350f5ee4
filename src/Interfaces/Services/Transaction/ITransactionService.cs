/*
 * Declares transaction operations. Reads cover all transactions, incomes only, expenses only,
 * deleted ones and a single id. Create and update return a TransactionResponse, and delete,
 * restore and permanent delete return a bool.
 */
using Melrarex.Application.DTO.Transaction;

namespace Melrarex.Application.Interfaces.Services.Transaction
{
    public interface ITransactionService
    {
        Task<IEnumerable<TransactionResponse>> GetAllTransactionsAsync();
        /// <summary>
        /// Income and expense listings are separate calls rather than a filter parameter on
        /// GetAllTransactionsAsync.
        /// </summary>
        Task<IEnumerable<TransactionResponse>> GetIncomeTransactionsAsync();
        Task<IEnumerable<TransactionResponse>> GetExpenseTransactionsAsync();
        Task<IEnumerable<TransactionResponse>> GetDeletedTransactionsAsync();
        Task<TransactionResponse> GetTransactionByIdAsync(int id);
        Task<TransactionResponse> CreateTransactionAsync(TransactionCreateRequest request);
        /// <summary>
        /// The target id comes as its own argument next to the request, the same shape as the bank
        /// account and supplier updates.
        /// </summary>
        Task<TransactionResponse> UpdateTransactionAsync(int id, TransactionUpdateRequest request);
        Task<bool> DeleteTransactionAsync(int id);
        Task<bool> RestoreTransactionAsync(int id);
        Task<bool> PermanentDeleteTransactionAsync(int id);
    }
}
