/// <summary>
/// Exposes the current tenant's schema name, client and user ids, member limit and license state,
/// and lets the schema be set.
/// </summary>
public interface ITenantProvider
{
    string GetSchemaName();
    int GetClientId();
    int GetUserId();
    void SetTenantSchema(string schemaName);
    int GetMemberLimit();
    bool IsLicenseActive();
}
