/*
 * Manages users across tenant schemas. A shared index maps each CPF to a schema name, so login can
 * find the schema before the user row is read. Login resolves that schema, sets it on the tenant
 * provider, checks the password and the account state, and issues a token that carries the schema
 * plus the client license's member limit and active flag. Creation and CPF changes keep the index
 * in step with the user row, and permanent deletion removes the index entry after the user is
 * deleted. Reads and updates otherwise map the user entity to UserResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTO.User;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Utils;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services
{
    public class UserService : IUserService
    {
        private readonly IUserRepository _userRepository;
        private readonly IClientRepository _clientRepository;
        private readonly IUserSchemaIndexRepository _userSchemaIndexRepository;
        private readonly ITenantProvider _tenantProvider;
        private readonly ITokenService _tokenService;

        public UserService(
            IUserRepository userRepository,
            IClientRepository clientRepository,
            IUserSchemaIndexRepository userSchemaIndexRepository,
            ITenantProvider tenantProvider,
            ITokenService tokenService)
        {
            _userRepository = userRepository;
            _clientRepository = clientRepository;
            _userSchemaIndexRepository = userSchemaIndexRepository;
            _tenantProvider = tenantProvider;
            _tokenService = tokenService;
        }

        /// <summary>
        /// Each failure throws its own message: missing input, no index entry, no user row, wrong
        /// password and inactive account.
        /// </summary>
        public async Task<UserLoginResponse> LoginAsync(UserLoginRequest request)
        {
            var cpf = CpfNormalize.cpfNormalizeRegex(request.Cpf);

            if (string.IsNullOrWhiteSpace(cpf))
                throw new Exception(ErrorType.RequiredField.ToString());

            if (string.IsNullOrWhiteSpace(request.Password))
                throw new Exception(ErrorType.RequiredField.ToString());

            var indexEntry = await _userSchemaIndexRepository.GetByCpfAsync(cpf);
            if (indexEntry == null)
                throw new Exception("Usuário não encontrado");

            // The schema is set before any user repository call. The user lookup, the schema name
            // read back below and the token all follow the indexed schema.
            _tenantProvider.SetTenantSchema(indexEntry.SchemaName);

            var user = await _userRepository.GetByCpfAsync(cpf);
            if (user == null)
                throw new Exception(ErrorType.InvalidCredentials.ToString());

            // The password is verified before the status check, so an inactive or deleted account
            // reports its state only when the right password is given.
            if (!PasswordHasher.VerifyPassword(request.Password, user.Password))
                throw new Exception("Senha inválida.");

            // Both a false Status and a soft delete block login.
            if (!user.Status || user.IsDeleted)
                throw new Exception("Conta inativa.");

            string currentSchema = _tenantProvider.GetSchemaName();

            // A missing client or license does not stop login. The token then carries a member
            // limit of 0 and an inactive license.
            var clientEntry = await _clientRepository.GetByIdAsync(user.IdClient);


            int memberLimit = clientEntry?.CurrentLicense?.MemberLimit ?? 0;
            bool isActive = clientEntry?.CurrentLicense?.IsActive ?? false;

            string token = _tokenService.GenerateUserToken(user, currentSchema, memberLimit, isActive);

            // Ids are returned as strings, and RoleType is always User here, whatever the user's
            // ProfileAccess.
            return new UserLoginResponse
            {
                Token = token,
                Id = user.Id.ToString(),
                IdClient = user.IdClient.ToString(),
                Cpf = user.Cpf,
                RoleType = RoleType.User.ToString(),
                ProfileAccess = user.ProfileAccess.ToString()
            };
        }

        /// <summary>
        /// Validation matches member creation but has no license or limit check. The index entry
        /// and the user row are written as two separate calls, index first, so a failed user insert
        /// leaves the index entry in place.
        /// </summary>
        public async Task<UserResponse> CreateUserAsync(UserCreateRequest request)
        {

            var cpf = CpfNormalize.cpfNormalizeRegex(request.Cpf);

            if (string.IsNullOrWhiteSpace(cpf))
                throw new Exception(ErrorType.RequiredField.ToString());

            if (!CpfNormalize.IsValid(cpf))
                throw new Exception(ErrorType.InvalidCPF.ToString());

            if (string.IsNullOrWhiteSpace(request.Name))
                throw new Exception(ErrorType.RequiredField.ToString());

            if ((await _userRepository.GetByCpfAsync(cpf)) != null)
                throw new Exception(ErrorType.Existing.ToString());

            var user = new User
            {
                IdClient = _tenantProvider.GetClientId(),
                Cpf = cpf,
                Name = request.Name.Trim(),
                Status = true,
                Email = request.Email,
                Phone = request.Phone,
                Password = PasswordHasher.HashPassword(request.Password),
                ProfileAccess = request.ProfileAccess
            };

            // Ties the normalized CPF to the schema the tenant provider reports for this request,
            // which is where login will later look for the user.
            var indexEntry = new UserSchemaIndex
            {
                Cpf = cpf,
                SchemaName = _tenantProvider.GetSchemaName()
            };
            await _userSchemaIndexRepository.CreateAsync(indexEntry);

            var created = await _userRepository.CreateAsync(user);

            // ProfileAccess is taken from the request, which is the value just stored.
            return new UserResponse
            {
                Id = created.Id,
                Cpf = created.Cpf,
                Name = created.Name,
                IsActive = true,
                ProfileAccess = request.ProfileAccess.ToString()
            };
        }

        /// <summary>
        /// Returns null for an unknown id rather than throwing. Phone and email are included here
        /// but not in GetDeletedUsersAsync.
        /// </summary>
        public async Task<UserResponse> GetUserByIdAsync(int id)
        {
            var user = await _userRepository.GetByIdAsync(id);

            if (user == null) return null;

            return new UserResponse
            {
                Id = user.Id,
                Cpf = user.Cpf,
                Name = user.Name,
                ProfileAccess = user.ProfileAccess.ToString(),
                IsActive = user.Status,
                Phone = user.Phone,
                Email = user.Email
            };
        }

        public async Task<List<UserResponse>> GetAllUsersAsync()
        {
            var users = await _userRepository.GetAllAsync();
            return users.Select(x => new UserResponse
            {
                Id = x.Id,
                Cpf = x.Cpf,
                Name = x.Name,
                ProfileAccess = x.ProfileAccess.ToString(),
                IsActive = x.Status,
                Phone = x.Phone,
                Email = x.Email,
            }).ToList();
        }

        public async Task<List<UserResponse>> GetDeletedUsersAsync()
        {
            var users = await _userRepository.GetDeletedAsync();
            return users.Select(x => new UserResponse
            {
                Id = x.Id,
                Cpf = x.Cpf,
                Name = x.Name,
                ProfileAccess = x.ProfileAccess.ToString(),
                IsActive = x.Status,
            }).ToList();
        }

        /// <summary>
        /// Name, Email and Phone use ??, so null keeps the old value but an empty string overwrites
        /// it. Only the password uses a blank check, and a blank password leaves the stored hash
        /// unchanged.
        /// </summary>
        public async Task<UserResponse> UpdateUserAsync(UserUpdateRequest request)
        {
            var existing = await _userRepository.GetByIdAsync(request.Id);
            if (existing == null)
                throw new Exception(ErrorType.NotFound.ToString());

            if (!string.IsNullOrWhiteSpace(request.Password))
            {
                existing.Password = PasswordHasher.HashPassword(request.Password);
            }


            existing.Name = request.Name ?? existing.Name;
            existing.Email = request.Email ?? existing.Email;
            existing.Phone = request.Phone ?? existing.Phone;

            // A blank CPF means no change. Otherwise the normalized value is compared with the
            // stored one, so the same CPF in another format counts as unchanged.
            var newCpf = !string.IsNullOrWhiteSpace(request.Cpf)
                 ? CpfNormalize.cpfNormalizeRegex(request.Cpf)
                 : existing.Cpf;

            if (newCpf != existing.Cpf)
            {
                if (!CpfNormalize.IsValid(newCpf))
                    throw new Exception(ErrorType.InvalidCPF.ToString());

                // Moves the index entry from the old CPF to the new one before the user is saved,
                // so later logins with the new CPF find the schema.
                await _userSchemaIndexRepository.UpdateCpfAsync(existing.Cpf, newCpf);
                existing.Cpf = newCpf;
            }

            var updated = await _userRepository.UpdateAsync(existing);

            return new UserResponse
            {
                Id = updated.Id,
                Cpf = updated.Cpf,
                Name = updated.Name,
                Email = updated.Email,
                Phone = updated.Phone,
                ProfileAccess = updated.ProfileAccess.ToString(),
                IsActive = updated.Status
            };
        }
        /// <summary>
        /// Same rules as UpdateUserAsync, except that the password is never changed here and
        /// ProfileAccess can be set. ProfileAccess uses ?? as well, so null leaves it as it was.
        /// </summary>
        public async Task<UserResponse> UpdateUserByClientAsync(UserUpdateByClientRequest request)
        {
            var existing = await _userRepository.GetByIdAsync(request.Id);

            if (existing == null)
                throw new Exception(ErrorType.NotFound.ToString());

            existing.Name = request.Name ?? existing.Name;

            var newCpf = !string.IsNullOrWhiteSpace(request.Cpf)
                ? CpfNormalize.cpfNormalizeRegex(request.Cpf)
                : existing.Cpf;

            if (newCpf != existing.Cpf)
            {
                if (!CpfNormalize.IsValid(newCpf))
                    throw new Exception(ErrorType.InvalidCPF.ToString());

                await _userSchemaIndexRepository.UpdateCpfAsync(existing.Cpf, newCpf);
                existing.Cpf = newCpf;
            }

            existing.Email = request.Email ?? existing.Email;
            existing.Phone = request.Phone ?? existing.Phone;
            existing.ProfileAccess = request.ProfileAccess ?? existing.ProfileAccess;

            var updated = await _userRepository.UpdateAsync(existing);

            return new UserResponse
            {
                Id = updated.Id,
                Cpf = updated.Cpf,
                Name = updated.Name,
                Email = updated.Email,
                Phone = updated.Phone,
                ProfileAccess = updated.ProfileAccess.ToString(),
                IsActive = updated.Status
            };
        }
        /// <summary>
        /// The index entry is removed only when DeleteAsync reports success, using the CPF read
        /// before deletion. After that, login with this CPF fails at the index lookup.
        /// </summary>
        public async Task<bool> PermanentDeleteUserAsync(int id)
        {
            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
                throw new Exception(ErrorType.NotFound.ToString());

            var deletedUser = await _userRepository.DeleteAsync(id);

            if (deletedUser)
            {
                await _userSchemaIndexRepository.DeleteAsync(user.Cpf);
            }

            return deletedUser;
        }

        /// <summary>
        /// Soft delete keeps the index entry, so a soft-deleted user still resolves to its schema
        /// on login, which then refuses it.
        /// </summary>
        public async Task<bool> DeleteUserAsync(int id)
        {
            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
                throw new Exception(ErrorType.NotFound.ToString());

            user.IsDeleted = true;
            await _userRepository.UpdateAsync(user);
            return true;

        }

        /// <summary>
        /// Clears only IsDeleted and leaves Status as it was, so a user deactivated before deletion
        /// still cannot log in.
        /// </summary>
        public async Task<bool> RestoreUserAsync(int id)
        {

            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
                throw new Exception(ErrorType.NotFound.ToString());

            user.IsDeleted = false;
            await _userRepository.UpdateAsync(user);
            return true;
        }

        /// <summary>
        /// Toggles between active and inactive; login refuses an inactive user.
        /// </summary>
        public async Task<bool> ChangeStatusAsync(int id)
        {

            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
                throw new Exception(ErrorType.NotFound.ToString());

            // Each call flips the flag, and IsDeleted is not touched.
            user.Status = !user.Status;
            await _userRepository.UpdateAsync(user);
            return true;
        }
    }
}
