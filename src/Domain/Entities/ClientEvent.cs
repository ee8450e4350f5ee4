using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Audit log entry of a tenant, stored in the client's schema.
/// </summary>
public class ClientEvent
{
    public long Id { get; set; }
    public ClientEventType Type { get; set; }
    public EventEntityType EntityType { get; set; }
    public int? EntityId { get; set; }
    public string? DataJson { get; set; }
    public int? UserId { get; set; }
    public string? UserName { get; set; }
    public DateTime CreationTime { get; set; }
}
