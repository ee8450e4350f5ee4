/*
 * Identifies a member by a required id and carries optional replacement Cpf and name values.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Member;

public class MemberUpdateRequest
{
    [Required]
    public int Id { get; set; } 

    public string? Cpf { get; set; } = null!;

    public string? Name { get; set; } = null!;
}
