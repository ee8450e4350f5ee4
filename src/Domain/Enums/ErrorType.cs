/*
 * Lists the error names that UserFriendlyException uses as its message when no text is given.
 */
namespace Melrarex.Domain.Enums;

/// <summary>
/// Error names thrown as exception messages.
/// </summary>
public enum ErrorType
{
    /// <summary>
    /// Renaming a member changes the message users see, because the exception falls back to the
    /// member's name.
    /// </summary>
    InvalidData,
    UserNotFound,
    NotFound,
    InvalidCnpj,
    AlreadyExiste,
    RequiredField,
    InvalidCredentials,
    InvalidCPF,
    Existing,
    MemberHasTransactionsCannotDelete,
    InvalidRequest,
    InvalidParameter,
    AccountInUse,
    ClientNotFound,
    CannotDeleteResourceWithLinkedData,
    BadRequest,
    InvalidCpfCnpj,
    ValidationFailed,
    Conflict,
    InvalidValue
}
