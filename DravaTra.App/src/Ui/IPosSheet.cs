namespace DravaTra.App.Ui;

/// <summary>
/// A sheet on the shell's stack. The shell sends it Enter and Back, asks whether it may be
/// dismissed, keeps the ones that stay on top above the others, and tells it when it is closed.
/// A sheet overrides only what it handles.
/// </summary>
public interface IPosSheet
{
    /// <summary>False while the sheet must not be closed by Back or a tap outside.</summary>
    bool CanDismiss => true;

    /// <summary>True for a sheet that new sheets open beneath.</summary>
    bool StaysOnTop => false;

    /// <summary>Handles Enter; false leaves the key unhandled.</summary>
    bool OnEnter() => false;

    /// <summary>Handles Back inside the sheet; false lets the shell close it.</summary>
    bool OnBack() => false;

    /// <summary>Called once after the shell has taken the sheet off its stack.</summary>
    void OnClosed()
    {
    }
}
