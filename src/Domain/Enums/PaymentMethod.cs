namespace Melrarex.Domain.Enums;

/// <summary>
/// How a transaction was paid.
/// </summary>
public enum PaymentMethod
{
    Cash,
    Check,
    Deposit,
    Transfer,
    DebitCard,
    CreditCard,
    BankSlip,
    Invoice,
    InternetBanking,
    Pix
}
