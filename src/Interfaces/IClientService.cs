/*
 * Declares the client operations: login with credentials, creation, lookup of one client, all
 * clients or deleted clients, updates by the client or by an admin, delete, restore, permanent
 * delete and status change.
 */
using Melrarex.Application.DTO.Client;

namespace Melrarex.Application.Interfaces;

public interface IClientService
{
    Task<ClientLoginResponse> LoginAsync(ClientLoginRequest request);
    Task<ClientResponse> CreateClientAsync(ClientCreateRequest request);
    Task<ClientResponse> GetClientByIdAsync(int id);
    Task<List<ClientResponse>> GetAllClientsAsync();
    Task<List<ClientResponse>> GetDeletedClientsAsync();
    Task<ClientResponse> UpdateClientAsync(ClientUpdateRequest request);
    Task<ClientResponse> UpdateClientByAdminAsync(ClientUpdateByAdminRequest request);
    Task<bool> PermanentDeleteClientAsync(int id);
    Task<bool> DeleteClientAsync(int id);
    Task<bool> RestoreClientAsync(int id);
    /// <summary>
    /// Takes only an id, so the new status is chosen by the implementation, not by the caller.
    /// </summary>
    Task<bool> ChangeStatusAsync(int id);
}
