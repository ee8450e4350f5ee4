/*
 * Manages the tenant's members. Creation checks the license and the member limit from the tenant
 * provider, then normalizes and validates the CPF and name, and refuses a CPF that is already
 * stored. It then saves an active member stamped with the tenant's client id. Reads map member
 * entities to MemberResponse, and update changes only the name and CPF. Removal is either an
 * IsDeleted flag or a repository delete, and both are refused while the transaction repository
 * reports transactions for the member. Status is a separate active flag that is toggled
 * independently of deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTO.Member;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Utils;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services
{
    public class MemberService : IMemberService
    {
        private readonly IMemberRepository _memberRepository;
        /// <summary>
        /// Supplies the license state, member limit and client id that creation depends on.
        /// </summary>
        private readonly ITenantProvider _tenantProvider;
        /// <summary>
        /// Used only to block deletion of members that still have transactions.
        /// </summary>
        private readonly ITransactionRepository _transactionRepository;

        public MemberService(IMemberRepository memberRepository, ITenantProvider tenantProvider, ITransactionRepository transactionRepository)
        {
            _memberRepository = memberRepository;
            _tenantProvider = tenantProvider;
            _transactionRepository = transactionRepository;
        }

        /// <summary>
        /// Checks run in this order: license, then limit, then input, then uniqueness. An expired
        /// license or a full plan is therefore reported even for a malformed request. For example,
        /// with a limit of 50 and 50 members counted, the 51st create throws before the CPF is
        /// looked at.
        /// </summary>
        public async Task<MemberResponse> CreateMemberAsync(MemberCreateRequest request)
        {
            if (!_tenantProvider.IsLicenseActive()) throw new Exception("Sua licença expirou ou está inativa.");
            int limit = _tenantProvider.GetMemberLimit();
            int currentMembers = await _memberRepository.GetTotalMembersCountAsync();
            if (currentMembers >= limit)
                throw new Exception($"Limite de {limit} membros atingido para o seu plano atual.");
            // The normalized CPF is what gets validated, looked up and stored. A CPF that
            // normalizes to blank is reported as RequiredField rather than InvalidCPF.
            var cpf = CpfNormalize.cpfNormalizeRegex(request.Cpf);

            if (string.IsNullOrWhiteSpace(cpf))
                throw new Exception(ErrorType.RequiredField.ToString());

            if (!CpfNormalize.IsValid(cpf))
                throw new Exception(ErrorType.InvalidCPF.ToString());

            if (string.IsNullOrWhiteSpace(request.Name))
                throw new Exception(ErrorType.RequiredField.ToString());

            if ((await _memberRepository.GetByCpfAsync(cpf)) != null)
                throw new Exception(ErrorType.Existing.ToString());

            // IdClient comes from the tenant provider, not the request. The name is trimmed here,
            // while update stores it exactly as sent.
            var member = new Member
            {
                IdClient = _tenantProvider.GetClientId(),
                Cpf = cpf,
                Name = request.Name.Trim(),
                Status = true,
                CreationTime = DateTime.UtcNow
            };

            var created = await _memberRepository.CreateAsync(member);

            // IsActive is set to true directly, matching Status = true above. CreationTime is left
            // unset in this response.
            return new MemberResponse
            {
                Id = created.Id,
                Cpf = created.Cpf,
                Name = created.Name,
                IsActive = true
            };
        }

        /// <summary>
        /// Returns null for an unknown id rather than throwing. Every other id-based method here
        /// throws NotFound instead.
        /// </summary>
        public async Task<MemberResponse> GetMemberByIdAsync(int id)
        {
            var member = await _memberRepository.GetByIdAsync(id);
            if (member == null) return null;

            return new MemberResponse
            {
                Id = member.Id,
                Cpf = member.Cpf,
                Name = member.Name,
                CreationTime = member.CreationTime.Value,
                IsActive = member.Status

            };
        }

        /// <summary>
        /// Which members are included is decided by GetAllAsync in the repository. This method only
        /// maps fields and leaves CreationTime unset.
        /// </summary>
        public async Task<List<MemberResponse>> GetAllMembersAsync()
        {
            var entries = await _memberRepository.GetAllAsync();
            return entries.Select(x => new MemberResponse
            {
                Id = x.Id,
                Cpf = x.Cpf,
                Name = x.Name,
                IsActive = x.Status

            }).ToList();
        }

        /// <summary>
        /// Uses the same mapping as GetAllMembersAsync, applied to the repository's deleted list.
        /// </summary>
        public async Task<List<MemberResponse>> GetDeletedMembersAsync()
        {
            var entries = await _memberRepository.GetDeletedAsync();
            return entries.Select(x => new MemberResponse
            {
                Id = x.Id,
                Cpf = x.Cpf,
                Name = x.Name,
                IsActive = x.Status

            }).ToList();
        }

        /// <summary>
        /// Loads the entity, applies only the fields that were sent and saves it with UpdateAsync.
        /// The response leaves IsActive and CreationTime at their defaults.
        /// </summary>
        public async Task<MemberResponse> UpdateMemberAsync(MemberUpdateRequest request)
        {
            var existing = await _memberRepository.GetByIdAsync(request.Id);
            if (existing == null)
                throw new Exception(ErrorType.NotFound.ToString());

            // A null, empty or whitespace Name keeps the current value.
            existing.Name = string.IsNullOrWhiteSpace(request.Name) ? existing.Name : request.Name;

            // CPF is changed only when a non-blank value is sent; as on creation, a CPF of another
            // member is refused.
            if (!string.IsNullOrWhiteSpace(request.Cpf))
            {
                var cpf = CpfNormalize.cpfNormalizeRegex(request.Cpf);

                if (!CpfNormalize.IsValid(cpf))
                    throw new Exception(ErrorType.InvalidCPF.ToString());

                var other = await _memberRepository.GetByCpfAsync(cpf);
                // Finding the CPF on this same member is allowed, so resending the current CPF in
                // any format does not fail.
                if (other != null && other.Id != existing.Id)
                    throw new Exception(ErrorType.Existing.ToString());

                existing.Cpf = cpf;
            }

            var updated = await _memberRepository.UpdateAsync(existing);

            return new MemberResponse
            {
                Id = updated.Id,
                Cpf = updated.Cpf,
                Name = updated.Name
            };
        }

        /// <summary>
        /// Hard delete. The transaction check runs before DeleteAsync, so a member referenced by
        /// transactions is kept. The result is whatever DeleteAsync reports.
        /// </summary>
        public async Task<bool> PermanentDeleteMemberAsync(int id)
        {
            var member = await _memberRepository.GetByIdAsync(id);
            if (member == null)
                throw new Exception(ErrorType.NotFound.ToString());

            bool hasLinkedTransactions = await _transactionRepository.ExistsByMemberAsync(id);
            if (hasLinkedTransactions)
            {
                // Carries the error type itself, unlike the other checks, which throw its ToString
                // text.
                throw new UserFriendlyException(ErrorType.MemberHasTransactionsCannotDelete);
            }

            return await _memberRepository.DeleteAsync(id);
        }
        /// <summary>
        /// Soft delete with the same transaction guard. The row stays with IsDeleted set, so
        /// RestoreMemberAsync can undo it. Returns true once UpdateAsync completes.
        /// </summary>
        public async Task<bool> DeleteMemberAsync(int id)
        {
            var member = await _memberRepository.GetByIdAsync(id);
            if (member == null)
                throw new Exception(ErrorType.NotFound.ToString());

            bool hasLinkedTransactions = await _transactionRepository.ExistsByMemberAsync(id);
            if (hasLinkedTransactions)
            {
                throw new UserFriendlyException(ErrorType.MemberHasTransactionsCannotDelete);
            }
            member.IsDeleted = true;
            await _memberRepository.UpdateAsync(member);
            return true;

        }

        /// <summary>
        /// Has no transaction check and does not check whether the member is deleted. Restoring a
        /// member that is not deleted saves it with IsDeleted still false.
        /// </summary>
        public async Task<bool> RestoreMemberAsync(int id)
        {
            var member = await _memberRepository.GetByIdAsync(id);
            if (member == null)
                throw new Exception(ErrorType.NotFound.ToString());

            member.IsDeleted = false;
            await _memberRepository.UpdateAsync(member);
            return true;
        }

        /// <summary>
        /// Flips Status on each call, so two calls leave the member as it was. IsDeleted is not
        /// touched.
        /// </summary>
        public async Task<bool> ChangeStatusAsync(int id)
        {
            var member = await _memberRepository.GetByIdAsync(id);
            if (member == null)
                throw new Exception(ErrorType.NotFound.ToString());

            member.Status = !member.Status;
            await _memberRepository.UpdateAsync(member);
            return true;
        }
    }
}
