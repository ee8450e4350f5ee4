/*
 * Describes one recorded client event: its type, the kind and id of the affected entity, optional
 * JSON data, the acting user's id and name, and its creation time.
 */
using System.Text.Json;

namespace Melrarex.Application.DTO.ClientEvent;

public class ClientEventResponse
{
    public long Id { get; set; }
    public string Type { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public int? EntityId { get; set; }
    public JsonElement? Data { get; set; }
    public int? UserId { get; set; }
    public string? UserName { get; set; }
    public DateTime CreationTime { get; set; }
}
