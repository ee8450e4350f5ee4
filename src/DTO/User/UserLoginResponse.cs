/*
 * Returns a user login result: a token, the user id, a client id, the Cpf and profile access, with
 * the role type defaulting to "USER".
 */
namespace Melrarex.Application.DTO.User;

public class UserLoginResponse
{
    public string Token { get; set; } = null!;

    public string Id { get; set; } = null!;

    public string IdClient { get; set; } = null!;

    public string Cpf { get; set; } = null!;
    public string ProfileAccess { get; set; } = null!;

    public string RoleType { get; set; } = "USER";
}
