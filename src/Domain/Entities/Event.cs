using Melrarex.Domain.Enums;

namespace Melrarex.Domain.Entities;

/// <summary>
/// Platform-wide event, such as a licence request, with its data as JSON.
/// </summary>
public class Event
{
    public int Id { get; set; }
    public EventType Type { get; set; }
    public string? Text { get; set; }
    public string? DataJson { get; set; }
    public DateTime CreationTime { get; set; }
}
