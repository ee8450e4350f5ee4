using System.Security.Claims;
using Melrarex.Domain.Enums;

namespace Melrarex.Infrastructure.Services;

/// <summary>
/// The request's tenant, read from the claims of its bearer token; a schema given to
/// SetTenantSchema holds for the rest of the request.
/// </summary>
public class TenantProvider : ITenantProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private string? _schemaName;

    public TenantProvider(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public string GetSchemaName()
    {
        return _schemaName ?? Claim(TokenService.SchemaClaim) ?? "public";
    }

    public void SetTenantSchema(string schemaName)
    {
        _schemaName = schemaName;
    }

    public int GetClientId()
    {
        return int.TryParse(Claim(TokenService.ClientIdClaim), out var clientId) ? clientId : 0;
    }

    /// <summary>
    /// The signed-in user's id; 0 for an admin's or a client's token.
    /// </summary>
    public int GetUserId()
    {
        return _httpContextAccessor.HttpContext?.User.IsInRole(RoleType.User.ToString()) == true
            && int.TryParse(Claim(ClaimTypes.NameIdentifier), out var userId) ? userId : 0;
    }

    public int GetMemberLimit()
    {
        return int.TryParse(Claim(TokenService.MemberLimitClaim), out var memberLimit) ? memberLimit : 0;
    }

    public bool IsLicenseActive()
    {
        return bool.TryParse(Claim(TokenService.LicenseActiveClaim), out var active) && active;
    }

    private string? Claim(string type)
    {
        return _httpContextAccessor.HttpContext?.User.FindFirst(type)?.Value;
    }
}
