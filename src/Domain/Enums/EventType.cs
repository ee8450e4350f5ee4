namespace Melrarex.Domain.Enums;

/// <summary>
/// Kind of platform-wide event.
/// </summary>
public enum EventType
{
    General,
    RequestLicense
}
