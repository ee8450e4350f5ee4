/*
 * Holds a transaction as returned to callers: its type, payment method, amount and linked ids,
 * plus audit fields recording when and by which user id it was created, updated and deleted, and a
 * deletion flag.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Transaction;

public class TransactionResponse
{
    public int Id { get; set; }
    public TransactionType Type { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public decimal Amount { get; set; }
    public int CategoryId { get; set; }
    public int AccountId { get; set; }
    public int? MemberId { get; set; }
    public int? SupplierId { get; set; }
    public DateTime? PaymentDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public int? UpdatedBy { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
    public bool IsDeleted { get; set; }
}
