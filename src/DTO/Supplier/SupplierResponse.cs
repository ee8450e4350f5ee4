/*
 * Holds a supplier as returned to callers: its id, name, Cnpj-or-Cpf, description, optional phone
 * and bank details, and a boolean status.
 */
namespace Melrarex.Application.DTO.Supplier;

public class SupplierResponse
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;

    public string CnpjOrCpf { get; set; } = null!;

    public string Description { get; set; } = null!;

    public string? Phone { get; set; }

    public string? AccountNumber { get; set; }

    public string? Agency { get; set; }

    public string? Bank { get; set; }

    public bool Status { get; set; }
}
