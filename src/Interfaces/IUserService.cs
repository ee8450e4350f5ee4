/*
 * Declares user operations. Login turns a UserLoginRequest into a UserLoginResponse, alongside
 * create, get-by-id and list methods. Delete, permanent delete, restore and status change are all
 * keyed by id and return a bool.
 */
using Melrarex.Application.DTO.User;

namespace Melrarex.Application.Interfaces
{
    public interface IUserService
    {
        Task<UserLoginResponse> LoginAsync(UserLoginRequest request);
        Task<UserResponse> CreateUserAsync(UserCreateRequest request);
        Task<UserResponse> GetUserByIdAsync(int id);
        Task<List<UserResponse>> GetAllUsersAsync();
        Task<List<UserResponse>> GetDeletedUsersAsync();
        Task<UserResponse> UpdateUserAsync(UserUpdateRequest request);
        /// <summary>
        /// This second update path has its own request type, UserUpdateByClientRequest, kept apart
        /// from UpdateUserAsync.
        /// </summary>
        Task<UserResponse> UpdateUserByClientAsync(UserUpdateByClientRequest request);
        Task<bool> PermanentDeleteUserAsync(int id);
        Task<bool> DeleteUserAsync(int id);
        Task<bool> RestoreUserAsync(int id);
        Task<bool> ChangeStatusAsync(int id);
    }
}
