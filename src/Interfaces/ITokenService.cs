using Melrarex.Domain.Entities;

namespace Melrarex.Application.Interfaces
{
    /// <summary>
    /// Issues tokens for three principals: admins, clients and users.
    /// </summary>
    public interface ITokenService
    {
        string GenerateAdminToken(Admin admin);
        string GenerateClientToken(Client client);

        /// <summary>
        /// Gera token com schema e limite de membros.
        /// </summary>
        string GenerateUserToken(User user, string schemaName, int memberLimit, bool isLicenseActive);
    }
}
