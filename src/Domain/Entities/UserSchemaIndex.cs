namespace Melrarex.Domain.Entities;

/// <summary>
/// Global CPF-to-schema entry that lets a user sign in before the tenant is known.
/// </summary>
public class UserSchemaIndex
{
    public string Cpf { get; set; } = null!;
    public string SchemaName { get; set; } = null!;
}
