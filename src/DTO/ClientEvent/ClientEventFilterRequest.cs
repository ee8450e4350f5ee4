using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.ClientEvent;

/// <summary>
/// Every filter is optional, the page too; From and To bound the creation time. Constructor
/// parameters, so that a query string may leave any of them out.
/// </summary>
public record ClientEventFilterRequest(
    EventEntityType? EntityType = null,
    int? EntityId = null,
    ClientEventType? Type = null,
    DateTime? From = null,
    DateTime? To = null,
    int Page = 0,
    int PageSize = 0);
