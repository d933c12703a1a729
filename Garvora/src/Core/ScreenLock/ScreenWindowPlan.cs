namespace Garvora.Core.ScreenLock;

/// <summary>
/// What a screen lock does to its window at one lock level: fullscreen, topmost, the keyboard
/// hook, refocusing when another window takes focus, keeping the machine awake, and refusing to
/// close.
/// </summary>
/// <param name="Fullscreen">borderless, maximized window.</param>
/// <param name="Topmost">the window stays above other windows.</param>
/// <param name="KeyHook">system keys (Alt+Tab, Win, ...) are caught by the keyboard hook.</param>
/// <param name="Refocus">focus is taken back shortly after another program's window takes it.</param>
/// <param name="KeepAwake">the system and the display are kept from sleeping.</param>
/// <param name="CloseGuard">closing the window is refused.</param>
public sealed record ScreenWindowPlan(
    bool Fullscreen, bool Topmost, bool KeyHook, bool Refocus, bool KeepAwake, bool CloseGuard)
{
    /// <summary>No lock: an ordinary window.</summary>
    public static readonly ScreenWindowPlan Open = new(false, false, false, false, false, false);
}
