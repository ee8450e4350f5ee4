/*
 * Returns a client login result: a token, the client's id, Cnpj and schema, with the role type
 * defaulting to "CLIENT".
 */
namespace Melrarex.Application.DTO.Client;

public class ClientLoginResponse
{
    public string Token { get; set; } = null!;

    public string Id { get; set; } = null!;

    public string Cnpj { get; set; } = null!;

    public string Schema { get; set; } = null!;

    public string RoleType { get; set; } = "CLIENT";
}
