using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Exceptions;

/// <summary>
/// An error meant for the user: its message is the given text, else the ErrorType's name.
/// </summary>
public class UserFriendlyException : Exception
{
    public UserFriendlyException(ErrorType errorType, string? message = null)
        : base(message ?? errorType.ToString())
    {
    }
}
