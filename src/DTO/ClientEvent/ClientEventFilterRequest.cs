using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.ClientEvent;

/// <summary>
/// Every filter is optional; From and To bound the creation time.
/// </summary>
public class ClientEventFilterRequest
{
    public EventEntityType? EntityType { get; set; }
    public int? EntityId { get; set; }
    public ClientEventType? Type { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
