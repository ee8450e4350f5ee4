using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Clients in the public schema, and the creation of each client's own schema.
/// </summary>
public interface IClientRepository : IRepository<Client>
{
    Task<Client?> GetByCnpjAsync(string cnpj);
    Task CreatePhysicalSchemaAsync(string schemaName);
}
