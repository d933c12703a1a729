namespace Garvora.Platform.Paths;

/// <summary>
/// Revisions of a location's starting defaults (service mode, layout, documents by business type).
/// A location that already worked before keeps revision 1, the set it was set up with; a new one
/// gets <see cref="CurrentRev"/>.
/// </summary>
public static class PosVerticalDefaults
{
    /// <summary>The revision a brand-new location starts on.</summary>
    public const int CurrentRev = 2;
}
