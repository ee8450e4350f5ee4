/*
 * Identifies the license to update by its id, which is its only field.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.License;

public class LicenseUpdateRequest
{
    [Required]
    public int Id { get; set; }
}
