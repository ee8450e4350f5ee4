/*
 * Manages client accounts: login by CNPJ, creation together with a database schema, reads mapped
 * to ClientResponse, updates by the client or by an admin, soft and permanent deletion, restore,
 * and status toggling. CNPJ input is reduced to digits by CnpjNormalize before every lookup or
 * store, so formatted and bare numbers find the same row. Every password written here goes through
 * PasswordHasher, and login upgrades legacy hashes to PBKDF2. Creation runs the row insert and the
 * schema creation through IDbTransactionRunner. Errors surface as a thrown Exception carrying an
 * ErrorType name or a fixed message.
 */
using Melrarex.Application.DTO.Client;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Utils;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services;

public class ClientService : IClientService
{
    private readonly IClientRepository _clientRepository;
    private readonly ITokenService _tokenService;
    private readonly IDbTransactionRunner _dbTransactionRunner;

    public ClientService(IClientRepository clientRepository, ITokenService tokenService, IDbTransactionRunner dbTransactionRunner)
    {
        _clientRepository = clientRepository;
        _tokenService = tokenService;
        _dbTransactionRunner = dbTransactionRunner;
    }

    public async Task<ClientLoginResponse> LoginAsync(ClientLoginRequest request)
    {
        // Login only strips non-digits and checks for emptiness; check digits are not validated
        // here. A malformed number fails the lookup with UserNotFound. Input made only of
        // punctuation normalizes to empty and is rejected as InvalidData.
        string cleanCnpj = CnpjNormalize.cnpjNormalizeRegex(request.Cnpj);

        if (string.IsNullOrWhiteSpace(cleanCnpj))
            throw new Exception(ErrorType.InvalidData.ToString());

        if (string.IsNullOrWhiteSpace(request.Password))
            throw new Exception(ErrorType.InvalidData.ToString());

        var client = await _clientRepository.GetByCnpjAsync(cleanCnpj);

        if (client == null)
            throw new Exception(ErrorType.UserNotFound.ToString());

        // The password is verified before the status check, so an inactive or deleted client with
        // a wrong password gets the password error.
        bool validPass = PasswordHasher.VerifyPassword(request.Password, client.Password);
        if (!validPass)
            throw new Exception("Senha inválida.");

        if (!client.Status || client.IsDeleted)
            throw new Exception("Conta inativa.");

        // A legacy non-PBKDF2 hash is rewritten after a successful verify and saved before the
        // token is generated.
        if (!client.Password.StartsWith("pbkdf2:"))
        {
            client.Password = PasswordHasher.HashPassword(request.Password);
            await _clientRepository.UpdateAsync(client);
        }

        string token = _tokenService.GenerateClientToken(client);

        var clientResponse = new ClientLoginResponse
        {
            Token = token,
            Id = client.Id.ToString(),
            Cnpj = client.Cnpj,
            RoleType = RoleType.Client.ToString(),
            Schema = client.SchemaName
        };

        return clientResponse;
    }

    /// <summary>
    /// Validation order: digits present, CNPJ check digits, non-blank name, then no existing client
    /// with that CNPJ. A blank password is not checked here. Instead, PasswordHasher.HashPassword
    /// throws InvalidData while the entity is built, before anything is saved.
    /// </summary>
    public async Task<ClientResponse> CreateClientAsync(ClientCreateRequest request)
    {
        string cnpj = CnpjNormalize.cnpjNormalizeRegex(request.Cnpj);

        if (string.IsNullOrWhiteSpace(cnpj))
            throw new Exception(ErrorType.InvalidData.ToString());

        if (!CnpjNormalize.IsValid(cnpj))
            throw new Exception(ErrorType.InvalidCnpj.ToString());

        if (string.IsNullOrWhiteSpace(request.Name))
            throw new Exception(ErrorType.InvalidData.ToString());

        var existingClient = await _clientRepository.GetByCnpjAsync(cnpj);
        if (existingClient != null)
            throw new Exception(ErrorType.AlreadyExiste.ToString());

        var client = new Client
        {
            Cnpj = cnpj,
            Name = request.Name.Trim(),
            SchemaName = request.SchemaName.ToLower(),
            Status = true,
            Email = request.Email,
            Phone = request.Phone,
            Password = PasswordHasher.HashPassword(request.Password),
            Cep = request.Cep,
            AddressStreet = request.AddressStreet,
            AddressNeighborhood = request.AddressNeighborhood,
        };


        // The client row is saved before its schema is created, in one database transaction; if
        // schema creation fails, as for a schema name already in use, the row is rolled back.
        var created = await _dbTransactionRunner.RunTransactionAsync(async () =>
        {
            await _clientRepository.CreateAsync(client);
            await _clientRepository.CreatePhysicalSchemaAsync(client.SchemaName);
            return client;
        });

        // IsActive is set to true directly because the entity was created with Status true.
        return new ClientResponse
        {
            Id = created.Id,
            Cnpj = created.Cnpj,
            Name = created.Name,
            SchemaName = created.SchemaName,
            IsActive = true
        };

    }

    /// <summary>
    /// Returns null instead of throwing for a missing id. The license fields use null-conditional
    /// access, so they are null whenever CurrentLicense is not populated.
    /// </summary>
    public async Task<ClientResponse?> GetClientByIdAsync(int id)
    {
        var client = await _clientRepository.GetByIdAsync(id);
        if (client == null)
            return null;

        return new ClientResponse
        {
            Id = client.Id,
            Cnpj = client.Cnpj,
            Name = client.Name,
            SchemaName = client.SchemaName,
            IsActive = client.Status,
            CurrentLicenseId = client.CurrentLicenseId,
            MemberLimit = client.CurrentLicense?.MemberLimit,
            IsLicenseActive = client.CurrentLicense?.IsActive,
        };
    }

    /// <summary>
    /// The list mapping fills only id, CNPJ, name, schema and active flag; contact, address and
    /// license fields are left unset.
    /// </summary>
    public async Task<List<ClientResponse>> GetAllClientsAsync()
    {
        var clients = await _clientRepository.GetAllAsync();
        return clients.Select(x => new ClientResponse
        {
            Id = x.Id,
            Cnpj = x.Cnpj,
            Name = x.Name,
            SchemaName = x.SchemaName,
            IsActive = x.Status
        }).ToList();

    }

    /// <summary>
    /// Same reduced mapping as the full list, applied to the soft-deleted clients the repository
    /// returns.
    /// </summary>
    public async Task<List<ClientResponse>> GetDeletedClientsAsync()
    {
        var clients = await _clientRepository.GetDeletedAsync();
        return clients.Select(x => new ClientResponse
        {
            Id = x.Id,
            Cnpj = x.Cnpj,
            Name = x.Name,
            SchemaName = x.SchemaName,
            IsActive = x.Status
        }).ToList();
    }

    /// <summary>
    /// The password changes only when the request value is non-blank. The other fields use ??, so
    /// only null keeps the stored value; an empty string does overwrite it. CNPJ and SchemaName
    /// cannot be changed through this method.
    /// </summary>
    public async Task<ClientResponse> UpdateClientAsync(ClientUpdateRequest request)
    {
        var client = await _clientRepository.GetByIdAsync(request.Id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());

        if (!string.IsNullOrWhiteSpace(request.Password))
            client.Password = PasswordHasher.HashPassword(request.Password);

        client.Name = request.Name ?? client.Name;

        client.Email = request.Email ?? client.Email;

        client.Phone = request.Phone ?? client.Phone;
        client.Cep = request.Cep ?? client.Cep;
        client.AddressStreet = request.AddressStreet ?? client.AddressStreet;
        client.AddressNeighborhood = request.AddressNeighborhood ?? client.AddressNeighborhood;
        var updatedClient = await _clientRepository.UpdateAsync(client);

        return new ClientResponse
        {
            Id = updatedClient.Id,
            Cnpj = updatedClient.Cnpj,
            Name = updatedClient.Name,
            Email = updatedClient.Email,
            Phone = updatedClient.Phone,
            Cep = updatedClient.Cep,
            AddressStreet = updatedClient.AddressStreet,
            AddressNeighborhood = updatedClient.AddressNeighborhood,
            SchemaName = updatedClient.SchemaName
        };
    }

    /// <summary>
    /// Admin variant: it can change the CNPJ but not the password. The CNPJ is touched only when
    /// the request value is non-blank. It is then reduced to digits, must pass the check-digit
    /// test, and must not belong to another client. Example: resubmitting the client's own CNPJ
    /// finds the same row, whose Id matches, so the check passes.
    /// </summary>
    public async Task<ClientResponse> UpdateClientByAdminAsync(ClientUpdateByAdminRequest request)
    {
        var client = await _clientRepository.GetByIdAsync(request.Id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());

        client.Name = request.Name ?? client.Name;

        if (!string.IsNullOrWhiteSpace(request.Cnpj))
        {
            string cleanCnpj = CnpjNormalize.cnpjNormalizeRegex(request.Cnpj);
            if (!CnpjNormalize.IsValid(cleanCnpj))
                throw new Exception(ErrorType.InvalidCnpj.ToString());

            var existingClient = await _clientRepository.GetByCnpjAsync(cleanCnpj);
            if (existingClient != null && existingClient.Id != client.Id)
                throw new Exception(ErrorType.AlreadyExiste.ToString());

            client.Cnpj = cleanCnpj;
        }
            

        client.Email = request.Email ?? client.Email;
        client.Phone = request.Phone ?? client.Phone;
        client.Cep = request.Cep ?? client.Cep;
        client.AddressStreet = request.AddressStreet ?? client.AddressStreet;
        client.AddressNeighborhood = request.AddressNeighborhood ?? client.AddressNeighborhood;

        var updatedClient = await _clientRepository.UpdateAsync(client);

        return new ClientResponse
        {
            Id = updatedClient.Id,
            Cnpj = updatedClient.Cnpj,
            Name = updatedClient.Name,
            Email = updatedClient.Email,
            Phone = updatedClient.Phone,
            Cep = updatedClient.Cep,
            AddressStreet = updatedClient.AddressStreet,
            AddressNeighborhood = updatedClient.AddressNeighborhood,
            SchemaName = updatedClient.SchemaName,
            CurrentLicenseId = updatedClient.CurrentLicenseId
        };
    }

    /// <summary>
    /// The lookup turns a missing id into NotFound before the repository's permanent delete runs.
    /// </summary>
    public async Task<bool> PermanentDeleteClientAsync(int id)
    {
        var client = await _clientRepository.GetByIdAsync(id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());
        return await _clientRepository.DeleteAsync(id);
    }

    /// <summary>
    /// Soft delete: sets IsDeleted and keeps the row. Login rejects the client until
    /// RestoreClientAsync clears the flag.
    /// </summary>
    public async Task<bool> DeleteClientAsync(int id)
    {
        var client = await _clientRepository.GetByIdAsync(id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());

        client.IsDeleted = true;
        await _clientRepository.UpdateAsync(client);


        return true;

    }

    public async Task<bool> RestoreClientAsync(int id)
    {
        var client = await _clientRepository.GetByIdAsync(id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());
        client.IsDeleted = false;
        await _clientRepository.UpdateAsync(client);

        return true;
    }

    /// <summary>
    /// Toggles Status. While it is false, login fails with the inactive-account message even with
    /// the right password.
    /// </summary>
    public async Task<bool> ChangeStatusAsync(int id)
    {
        var client = await _clientRepository.GetByIdAsync(id);

        if (client == null)
            throw new Exception(ErrorType.NotFound.ToString());

        // Simple status toggle
        client.Status = !client.Status;

        await _clientRepository.UpdateAsync(client);
        return true;
    }
}
