using Melrarex.Domain.Entities;

namespace Melrarex.Domain.Interfaces.Repositories;

/// <summary>
/// The global CPF-to-schema index used by user sign-in.
/// </summary>
public interface IUserSchemaIndexRepository
{
    Task<UserSchemaIndex?> GetByCpfAsync(string cpf);
    Task<UserSchemaIndex> CreateAsync(UserSchemaIndex entity);
    Task UpdateCpfAsync(string oldCpf, string newCpf);
    Task<bool> DeleteAsync(string cpf);
}
