/*
 * Builds the design-mode "windows" button and the menus and sheets it opens. Attach installs a
 * factory on the design fit bar that yields the button only for an active mode with an editor. The
 * button opens a right-side menu, 440 wide, listing money windows, then service windows, then the
 * customer monitor. Each menu item closes the menu before opening its own target. Open shows a
 * service window's sheet, 520 wide, on the right.
 */
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Design.ServiceWindows;

internal static class PosServiceWindowDesign
{
    /// <summary>
    /// Подключает кнопку «окна» к панели режима дизайна: она открывает меню окон.
    /// </summary>
    internal static void Attach()
    {
        // ??= keeps any factory already set, so calling Attach again neither replaces it nor adds
        // a second one.
        PosDesignFitBar.Window ??= m =>
        {
            var ed = PosDesignViewState.For(m)?.Editor;
            // Returning null leaves the bar without this button when the view state has no editor
            // or the mode is not active.
            return ed is null || !m.Active ? null : WindowButton(m, ed);
        };
    }

    private static System.Windows.Controls.Button WindowButton(
        PosDesignMode mode, PosDesignEditor ed)
    {
        var b = Ux.Button("▤ " + PosAppStrings.DesignModeWindow, "pos-dm-window",
            () => OpenMenu(mode, ed), ButtonKind.Quiet, true);
        // The accessible name and tooltip use the plain title, without the ▤ glyph shown in the
        // visible label.
        System.Windows.Automation.AutomationProperties.SetName(b, PosAppStrings.DesignModeWindow);
        b.ToolTip = PosAppStrings.DesignModeWindow;
        return b;
    }

    private static void OpenMenu(PosDesignMode mode, PosDesignEditor ed)
    {
        ed.Shell.Open(new PosServiceWindowMenu(mode, ed), "design-window-menu",
            SheetPlacement.Right, 440);
    }

    /// <summary>
    /// Открывает лист служебного окна справа.
    /// </summary>
    internal static void Open(PosDesignMode mode, PosDesignEditor ed, string window)
    {
        // The sheet key carries the window id, so each window gets its own key, e.g. "hall" gives
        // "design-window-hall".
        ed.Shell.Open(new PosServiceWindowSheet(mode, ed, window), "design-window-" + window,
            SheetPlacement.Right, 520);
    }
}

/// <summary>
/// Меню окон режима дизайна: денежные окна, служебные окна и монитор покупателя.
/// </summary>
public sealed class PosServiceWindowMenu : System.Windows.Controls.UserControl, IPosSheet
{
    internal PosServiceWindowMenu(PosDesignMode mode, PosDesignEditor ed)
    {
        var panel = new System.Windows.Controls.StackPanel();
        // Строка не ниже 9 мм и не ниже 48; без данных экрана — 48.
        var row = System.Math.Max(48, ed.Shell.Session.ScreenDipPerMm is { } k && k > 0 ? k * 9 : 48);
        foreach (var window in DravaTra.App.Design.Windows.Money.PosMoneyWindowIds.Windows)
        {
            // Only "openBills" gets a rewritten automation id, "pos-dm-window-open-bills"; other
            // ids are used as they stand.
            System.Windows.Controls.Button b = Ux.Button(ed.Names.WindowName(window) ?? window, "pos-dm-window-" + (window == "openBills" ? "open-bills" : window), () =>
            {
                // The menu closes before the money window opens, so the menu does not stay under
                // it.
                ed.Shell.Close(this);
                DravaTra.App.Design.Windows.Money.PosMoneyWindows.Open(mode, window);
            });
            // Пункт во всю ширину, текст слева, высота не меньше строки.
            b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            b.MinHeight = row;
            b.Margin = new System.Windows.Thickness(0, 0, 0, 6);
            panel.Children.Add(b);
        }
        // Each entry pairs a window key, used for its name and for Open, with a separate id used
        // only in the automation id.
        foreach (var (window, id) in PosWindowZoneRules.Windows)
        {
            System.Windows.Controls.Button b = Ux.Button(ed.Names.WindowName(window) ?? window, "pos-dm-window-" + id, () =>
            {
                ed.Shell.Close(this);
                PosServiceWindowDesign.Open(mode, ed, window);
            });
            b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            b.MinHeight = row;
            b.Margin = new System.Windows.Thickness(0, 0, 0, 6);
            panel.Children.Add(b);
        }
        // Монитор покупателя открывается и из меню.
        var cs = Ux.Button(ed.Names.WindowName("customerScreen") ?? PosAppStrings.DesignModeNamesWindowCustomerScreen, "pos-dm-window-customer-screen", () =>
        {
            ed.Shell.Close(this);
            DravaTra.App.Design.CustomerScreen.PosCustomerScreenDesign.Open(mode);
        });
        // The customer-screen item falls back to its fixed string when the names table has no
        // "customerScreen" entry.
        cs.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        cs.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        cs.MinHeight = row;
        cs.Margin = new System.Windows.Thickness(0, 0, 0, 6);
        panel.Children.Add(cs);
        // The frame's close action and every item close this same menu instance through the
        // editor's shell.
        Content = PosSheet.Frame(PosAppStrings.DesignModeWindow, panel,
            () => ed.Shell.Close(this), "pos-dm-window-menu");
    }
}
