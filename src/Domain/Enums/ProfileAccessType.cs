namespace Melrarex.Domain.Enums;

/// <summary>
/// Access profile of a staff user.
/// </summary>
public enum ProfileAccessType
{
    Administrator,
    Financial,
    Viewer
}
