/*
 * Wraps the given field-name-to-value dictionary itself, without copying it, as an entity's
 * captured state.
 */
namespace Melrarex.Application.DTO.Common;

public class EntitySnapshot
{
    public Dictionary<string, object?> Fields { get; }

    public EntitySnapshot(Dictionary<string, object?> fields)
    {
        Fields = fields;
    }
}
