using System;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Shell;
using DravaTra.App.Ui;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>
/// The seam between ListMode's routing and this catalog: ownership
/// only — nothing here activates the editor or opens a session.
/// </summary>
public static class PosMoneyWindows
{
    /// <summary>True for any window id this catalog recognises.</summary>
    public static bool IsMine(string? window) => PosMoneyWindowIds.Normalize(window) != null;

    /// <summary>
    /// Opens the selected window's sheet on the right. False — and no
    /// editor touched — for an unknown window or outside designing.
    /// </summary>
    public static bool Open(PosDesignMode mode, string? window)
    {
        var id = PosMoneyWindowIds.Normalize(window);
        // Both checks come before the view state is read, so an unknown id or inactive mode
        // returns false with nothing looked up.
        if (id == null || !mode.Active) return false;
        var editor = PosDesignViewState.For(mode)?.Editor;
        if (editor == null) return false;
        // The sheet key is built from the normalized id, so aliases of one window share one key.
        mode.Shell.Open(new PosMoneyWindowSheet(editor, id),
            "design-window-" + PosDesignEditRules.Kebab(id),
            SheetPlacement.Right, width: 560);
        return true;
    }
}
