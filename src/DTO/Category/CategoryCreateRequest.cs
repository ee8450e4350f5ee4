/*
 * Carries the input for creating a category: a required name of at most 150 characters, a type and
 * an optional parent id.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Category;

public class CategoryCreateRequest
{
    [Required]
    [MaxLength(150)]
    public string Name { get; set; } = null!;

    [Required]
    public CategoryType Type { get; set; }

    public int? ParentId { get; set; }
}
