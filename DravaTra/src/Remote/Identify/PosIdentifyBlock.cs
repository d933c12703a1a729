namespace DravaTra.Remote.Identify;

/// <summary>When the identify badge may cover the screen, and what presence the register reports.</summary>
public static class PosIdentifyBlock
{
    /// <summary>
    /// Why the badge must not show now; null when it may. The screen designer, a remote session without control
    /// and a locked or closed register block it, as does a screen the shell cannot name.
    /// </summary>
    public static string? Reason(string? screen, bool design, bool opSide, bool remoting) =>
        design ? "design" : remoting ? "remote" : opSide ? "operator" : string.IsNullOrEmpty(screen) ? "no-screen" : null;

    /// <summary><c>design</c> while the designer is open, <c>away</c> while staff-side busy, else <c>ready</c>.</summary>
    public static string PresenceState(bool design, bool opSide) => design ? "design" : opSide ? "away" : "ready";
}
