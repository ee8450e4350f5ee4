/*
 * Carries a new category name, capped at 150 characters, and an optional parent id.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Category;

public class CategoryUpdateRequest
{
    [MaxLength(150)]
    public string Name { get; set; }

    public int? ParentId { get; set; }
}
