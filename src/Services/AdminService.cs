/*
 * Handles administrator accounts: login with token issue, creation, edits, soft and permanent
 * deletion, restore, and toggling the active status. Every method goes through the admin
 * repository. Login also uses the token service, and all password work goes through
 * PasswordHasher. Emails are lowercased and trimmed on create, update and login, so stored values
 * and lookup values match. Failures throw a plain Exception whose message is an ErrorType name or
 * a fixed text; they are not signalled by return values.
 */
using Melrarex.Application.DTO.Admin;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Interfaces.Services;
using Melrarex.Application.Utils;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services;

public class AdminService : IAdminService
{
    private readonly IAdminRepository _adminRepository;
    private readonly ITokenService _tokenService;

    public AdminService(IAdminRepository adminRepository, ITokenService tokenService)
    {
        _adminRepository = adminRepository;
        _tokenService = tokenService;
    }

    /// <summary>
    /// The checks run in this order: blank fields, unknown email, wrong password, then an inactive
    /// or soft-deleted account. So a disabled account given a wrong password reports the password
    /// error.
    /// </summary>
    public async Task<AdminLoginResponse> LoginAsync(AdminLoginRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
            throw new Exception(ErrorType.InvalidData.ToString());

        if (string.IsNullOrWhiteSpace(request.Password))
            throw new Exception(ErrorType.InvalidData.ToString());

        // Normalize lookup (lowercase, trimmed)
        var admin = await _adminRepository.GetByEmailAsync(request.Email.ToLower().Trim());

        if (admin == null)
            throw new Exception(ErrorType.UserNotFound.ToString());

        bool validPass = PasswordHasher.VerifyPassword(request.Password, admin.Password);
        if (!validPass)
            throw new Exception("Senha inválida.");

        if (!admin.Status || admin.IsDeleted)
            throw new Exception("Conta inativa.");

        // A stored hash without the PBKDF2 prefix is in the older two-part format. After a
        // successful verify it is replaced by a fresh PBKDF2 hash and saved, so a legacy admin is
        // upgraded on their next login.
        if (!admin.Password.StartsWith("pbkdf2:"))
        {
            admin.Password = PasswordHasher.HashPassword(request.Password);
            await _adminRepository.UpdateAsync(admin);
        }

        string token = _tokenService.GenerateAdminToken(admin);

        // Admins get an empty Schema; client login returns the client's schema name in this field
        // instead.
        return new AdminLoginResponse
        {
            Token = token,
            Id = admin.Id.ToString(),
            Email = admin.Email,
            RoleType = RoleType.Admin.ToString(),
            Schema = ""
        };
    }

    /// <summary>
    /// Blank email or password is rejected up front. The stored hash is PBKDF2 from PasswordHasher,
    /// and new admins start with Status true.
    /// </summary>
    public async Task<Domain.Entities.Admin> CreateAdminAsync(AdminCreateRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
            throw new Exception(ErrorType.InvalidData.ToString());

        if (string.IsNullOrWhiteSpace(request.Password))
            throw new Exception(ErrorType.InvalidData.ToString());

        var admin = new Domain.Entities.Admin
        {
            Name = request.Name,
            Email = request.Email.ToLower().Trim(),
            Password = PasswordHasher.HashPassword(request.Password),
            Status = true
        };

        return await _adminRepository.CreateAsync(admin);
    }

    public async Task<Domain.Entities.Admin?> GetAdminByIdAsync(int id)
    {
        return await _adminRepository.GetByIdAsync(id);
    }

    public async Task<List<Domain.Entities.Admin>> GetAllAdminsAsync()
    {
        return await _adminRepository.GetAllAsync();
    }

    public async Task<List<Domain.Entities.Admin>> GetDeletedAdminsAsync()
    {
        return await _adminRepository.GetDeletedAsync();
    }

    /// <summary>
    /// Only non-blank fields overwrite stored values: a null or whitespace Name, Email or Password
    /// leaves the stored value unchanged. A new password is hashed before it is stored.
    /// </summary>
    public async Task<Domain.Entities.Admin> UpdateAdminAsync(Melrarex.Application.DTO.AdminUpdateRequest request)
    {
        var admin = await _adminRepository.GetByIdAsync(request.Id);

        if (admin == null)
            throw new Exception(ErrorType.NotFound.ToString());

        if (!string.IsNullOrWhiteSpace(request.Name))
            admin.Name = request.Name.Trim();

        if (!string.IsNullOrWhiteSpace(request.Email))
            admin.Email = request.Email.ToLower().Trim();

        if (!string.IsNullOrWhiteSpace(request.Password))
            admin.Password = PasswordHasher.HashPassword(request.Password);

        return await _adminRepository.UpdateAsync(admin);
    }

    /// <summary>
    /// The lookup first turns a missing id into a NotFound exception; only then does DeleteAsync
    /// remove the record.
    /// </summary>
    public async Task<bool> PermanentDeleteAdminAsync(int id)
    {
        var admin = await _adminRepository.GetByIdAsync(id);

        if (admin == null)
            throw new Exception(ErrorType.NotFound.ToString());
        return await _adminRepository.DeleteAsync(id);
    }

    /// <summary>
    /// Soft delete: sets IsDeleted and saves, keeping the row. RestoreAdminAsync clears the flag,
    /// and login refuses accounts while it is set.
    /// </summary>
    public async Task<bool> DeleteAdminAsync(int id)
    {
        var admin = await _adminRepository.GetByIdAsync(id);

        if (admin == null)
            throw new Exception(ErrorType.NotFound.ToString());
        admin.IsDeleted = true;
        await _adminRepository.UpdateAsync(admin);
        return true;

    }

    public async Task<bool> RestoreAdminAsync(int id)
    {
        var admin = await _adminRepository.GetByIdAsync(id);

        if (admin == null)
            throw new Exception(ErrorType.NotFound.ToString());

        admin.IsDeleted = false;
        await _adminRepository.UpdateAsync(admin);
        return true;
    }

    /// <summary>
    /// Flips Status on each call, so two calls restore the original value. While Status is false,
    /// login fails with the inactive-account message.
    /// </summary>
    public async Task<bool> ChangeStatusAsync(int id)
    {
        var admin = await _adminRepository.GetByIdAsync(id);

        if (admin == null)
            throw new Exception(ErrorType.NotFound.ToString());

        // Simple status toggle
        admin.Status = !admin.Status;

        await _adminRepository.UpdateAsync(admin);
        return true;
    }
}
