namespace Garvora.Platform.Resources;

/// <summary>
/// What the window and the system tell the resource sampler: sleep and wake, power and display
/// changes, render changes (DPI, tier, visibility) and whether the window is in the foreground.
/// </summary>
public interface IWindowsResourceEvents
{
    event Action? Suspending;
    event Action? Resumed;
    event Action? PowerChanged;
    event Action? DisplayChanged;
    event Action? RenderChanged;
    event Action<bool>? ForegroundChanged;

    /// <summary>True while the window is visible and not minimised.</summary>
    bool Foreground { get; }

    /// <summary>The window's render facts now.</summary>
    WindowsRenderFacts Render();
}
