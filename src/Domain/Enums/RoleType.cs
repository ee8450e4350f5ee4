namespace Melrarex.Domain.Enums;

/// <summary>
/// Kind of principal a token is issued to.
/// </summary>
public enum RoleType
{
    Admin,
    Client,
    User
}
