using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Income or expense entry on an account; its type decides the sign of its effect on the balance.
/// </summary>
public abstract class Transaction
{
    public int Id { get; set; }
    public TransactionType Type { get; set; }
    public decimal Amount { get; set; }
    public int CategoryId { get; set; }
    public Category? Category { get; set; }
    public int AccountId { get; set; }
    public BankAccount? Account { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public DateTime? PaymentDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public int? UpdatedBy { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
    public bool IsDeleted { get; set; }

    public decimal BalanceChange => CalculateBalanceChange(Type, Amount);

    /// <summary>
    /// An income adds its amount to the account and an expense takes it off.
    /// </summary>
    public static decimal CalculateBalanceChange(TransactionType type, decimal amount)
    {
        return type == TransactionType.Income ? amount : -amount;
    }
}

/// <summary>
/// Income, optionally received from a member.
/// </summary>
public class IncomeTransaction : Transaction
{
    public int? MemberId { get; set; }
    public Member? Member { get; set; }
}

/// <summary>
/// Expense paid to a supplier.
/// </summary>
public class ExpenseTransaction : Transaction
{
    public int SupplierId { get; set; }
    public Supplier? Supplier { get; set; }
}
