using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Node of the category tree; a root has no parent and Level 1.
/// </summary>
public class Category
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
    public CategoryType Type { get; set; }
    public int? ParentId { get; set; }
    public int Level { get; set; }
    public bool IsDeleted { get; set; }
    public List<Category> Children { get; set; } = new();
}
