/*
 * Carries the input for creating a transaction: its type, a positive amount, category, account and
 * payment method, with an optional payment date, member and supplier.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Transaction;

public class TransactionCreateRequest
{
    [Required]
    public TransactionType Type { get; set; }

    /// <summary>
    /// The range check rejects zero and negative amounts, so 0.01 is the smallest amount accepted.
    /// </summary>
    [Required]
    [Range(0.01, double.MaxValue, ErrorMessage = "O valor da transação deve ser maior que zero.")]
    public decimal Amount { get; set; }

    [Required]
    public int CategoryId { get; set; }

    [Required]
    public int AccountId { get; set; }

    [Required]
    public PaymentMethod PaymentMethod { get; set; }

    public DateTime? PaymentDate { get; set; }
    public int? MemberId { get; set; }
    public int? SupplierId { get; set; }
}
