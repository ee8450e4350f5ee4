/*
 * Carries optional new values for a transaction's editable fields; there is no type field, so a
 * transaction's type cannot be changed through this request.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Transaction;

public class TransactionUpdateRequest
{
    public decimal? Amount { get; set; }
    public int? CategoryId { get; set; }
    public int? AccountId { get; set; }
    public PaymentMethod? PaymentMethod { get; set; }
    public DateTime? PaymentDate { get; set; }
    public int? MemberId { get; set; }
    public int? SupplierId { get; set; } 
}
