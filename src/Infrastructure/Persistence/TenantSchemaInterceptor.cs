using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Melrarex.Infrastructure.Persistence;

/// <summary>
/// Sets the search path of each opened connection to the tenant schema of that moment, with public
/// behind it, so a schema changed in the middle of a request holds for the next query.
/// </summary>
public class TenantSchemaInterceptor : DbConnectionInterceptor
{
    private readonly ITenantProvider _tenantProvider;

    public TenantSchemaInterceptor(ITenantProvider tenantProvider)
    {
        _tenantProvider = tenantProvider;
    }

    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        using var command = SearchPathCommand(connection);
        command.ExecuteNonQuery();
    }

    public override async Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        await using var command = SearchPathCommand(connection);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private DbCommand SearchPathCommand(DbConnection connection)
    {
        var command = connection.CreateCommand();
        command.CommandText = $"SET search_path TO {AppDbContext.Quote(_tenantProvider.GetSchemaName())}, public";
        return command;
    }
}
