/*
 * Carries the input for creating a supplier: a required name, Cnpj-or-Cpf document and
 * description, plus an optional phone and optional bank account details.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Supplier;

public class SupplierCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    [Required]
    public string CnpjOrCpf { get; set; } = null!;

    [Required]
    public string Description { get; set; } = null!;

    public string? Phone { get; set; }

    public string? AccountNumber { get; set; }

    public string? Agency { get; set; }

    public string? Bank { get; set; }
}
