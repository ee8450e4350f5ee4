/*
 * Represents a category as a tree node, with its parent id, a level number, a deletion flag and a
 * list of nested child categories that starts empty.
 */
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Category;

public class CategoryResponse
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public CategoryType Type { get; set; }
    public int? ParentId { get; set; }
    public int Level { get; set; }  
    public bool IsDeleted { get; set; }
    public List<CategoryResponse> Children { get; set; } = new();
}
