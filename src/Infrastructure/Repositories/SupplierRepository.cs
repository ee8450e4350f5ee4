using Melrarex.Domain.Entities;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Melrarex.Infrastructure.Repositories;

/// <summary>
/// Suppliers in the current tenant schema.
/// </summary>
public class SupplierRepository : Repository<Supplier>, ISupplierRepository
{
    public SupplierRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<Supplier?> GetByCnpjOrCpfAsync(string cnpjOrCpf)
    {
        return await _context.Set<Supplier>().FirstOrDefaultAsync(s => s.CnpjOrCpf == cnpjOrCpf);
    }

    /// <summary>
    /// Suppliers not soft-deleted whose name contains the text, whatever the case.
    /// </summary>
    public async Task<List<Supplier>> GetByNameAsync(string name)
    {
        return await _context.Set<Supplier>().Where(s => !s.IsDeleted && EF.Functions.ILike(s.Name, "%" + name + "%")).ToListAsync();
    }
}
