/*
 * Builds signed JWTs for admins, clients and users from one HMAC-SHA256 key read from
 * configuration. Each generator fills its role-specific claims and hands them to Create, which
 * adds the subject and role, sets an eight-hour expiry and signs.
 */
using System.Text;
using Melrarex.Application.Interfaces;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Melrarex.Infrastructure.Services;

/// <summary>
/// Issues HMAC-signed JWTs; client and user tokens carry the tenant claims that TenantProvider reads.
/// </summary>
public class TokenService : ITokenService
{
    /// <summary>
    /// TenantProvider reads claims by these same constants, so a claim's name and the way it is
    /// read change together.
    /// </summary>
    public const string SchemaClaim = "schema";
    public const string ClientIdClaim = "clientId";
    public const string MemberLimitClaim = "memberLimit";
    public const string LicenseActiveClaim = "licenseActive";

    private readonly SymmetricSecurityKey _key;

    public TokenService(IConfiguration configuration)
    {
        _key = SigningKey(configuration);
    }

    public static SymmetricSecurityKey SigningKey(IConfiguration configuration)
    {
        // Program also calls this to validate incoming tokens, so signing and checking share one
        // key. A missing Jwt:Key throws when the null string is encoded.
        return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]!));
    }

    public string GenerateAdminToken(Admin admin)
    {
        // Admin tokens carry only sub and role, so TenantProvider falls back to the public schema
        // and a client id of 0 for them.
        return Create(admin.Id, RoleType.Admin, new());
    }

    public string GenerateClientToken(Client client)
    {
        return Create(client.Id, RoleType.Client, new()
        {
            [SchemaClaim] = client.SchemaName,
            [ClientIdClaim] = client.Id
        });
    }

    public string GenerateUserToken(User user, string schemaName, int memberLimit, bool isLicenseActive)
    {
        return Create(user.Id, RoleType.User, new()
        {
            [SchemaClaim] = schemaName,
            [ClientIdClaim] = user.IdClient,
            [MemberLimitClaim] = memberLimit,
            [LicenseActiveClaim] = isLicenseActive
        });
    }

    private string Create(int id, RoleType role, Dictionary<string, object> claims)
    {
        // These are written after the caller's claims, so sub and role always replace any entries
        // of the same name.
        claims["sub"] = id.ToString();
        claims["role"] = role.ToString();
        // Sets expiry eight hours after UtcNow and sets no issuer or audience, which matches
        // Program's validation that skips both.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = claims,
            Expires = DateTime.UtcNow.AddHours(8),
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
        });
    }
}
