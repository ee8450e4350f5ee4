using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// Suppliers in the current tenant schema.
/// </summary>
public interface ISupplierRepository : IRepository<Supplier>
{
    Task<Supplier?> GetByCnpjOrCpfAsync(string cnpjOrCpf);
    Task<List<Supplier>> GetByNameAsync(string name);
}
