/*
 * Carries the required Cpf and name for creating a member.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Member;

public class MemberCreateRequest
{
    [Required]
    public string Cpf { get; set; } = null!;

    [Required]
    public string Name { get; set; } = null!;
}
