/*
 * Declares the asynchronous contract for member management. Create and update take request objects
 * and return a MemberResponse, and the reads return one member or a list. Delete, permanent
 * delete, restore and status change take only an id and report a bool.
 */
using Melrarex.Application.DTO.Member;

namespace Melrarex.Application.Interfaces
{
    public interface IMemberService
    {
        Task<MemberResponse> CreateMemberAsync(MemberCreateRequest request);
        Task<MemberResponse> GetMemberByIdAsync(int id);
        Task<List<MemberResponse>> GetAllMembersAsync();
        Task<List<MemberResponse>> GetDeletedMembersAsync();
        Task<MemberResponse> UpdateMemberAsync(MemberUpdateRequest request);
        Task<bool> PermanentDeleteMemberAsync(int id);
        Task<bool> DeleteMemberAsync(int id);
        Task<bool> RestoreMemberAsync(int id);
        Task<bool> ChangeStatusAsync(int id);
    }
}
