/*
 * Builds the till's device menu as a sheet whose buttons and settings sit in one stack panel that
 * Render clears and rebuilds from scratch. The panel is rebuilt when the cash-shift, operator or
 * station-set state raises Changed, and again after each view-setting pick. Those subscriptions
 * are attached on Loaded and removed on Unloaded, so the menu only reacts while it is in the
 * visual tree. Action buttons close the sheet before running their action. View settings, the
 * register name and the appearance pickers apply in place and leave the sheet open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Models;
using Garvora.UI.Localization;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

/// <summary>The POS device menu — orders, shift, receipts, service fiscals, tips, held bills, online orders,
/// stored value, hall, kitchen stations, operator, autonomy, view settings, register name, bridge,
/// appearance, sign-out — as a sheet. Observes the stores and re-renders on state changes.</summary>
public sealed class DeviceMenuView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly StackPanel _col = new();

    public DeviceMenuView(PosShell shell)
    {
        _shell = shell;
        // The frame shows _col under the app title and calls Close when dismissed.
        Content = PosSheet.Frame(PosAppStrings.AppAppTitle, _col, Close);
        // Subscribing before the first Render means a state change that comes after this render
        // still triggers a refresh. WarmAsync is not awaited, so any later station-set state
        // change is picked up by the StationSet handler and re-renders.
        Loaded += (_, _) =>
        {
            shell.Models.Shift.State.Changed += OnChanged<CashShiftUiState>;
            shell.Session.Operator.Changed += OnChanged<OperatorUiState>;
            shell.Models.StationSet.State.Changed += OnChanged<StationSetUiState>;
            Render();
            shell.Models.StationSet.WarmAsync();
        };
        // Removing the same OnChanged<T> method groups matches the delegates added on Loaded.
        // Without this step the stores would keep this view alive and keep rebuilding a detached
        // panel.
        Unloaded += (_, _) =>
        {
            shell.Models.Shift.State.Changed -= OnChanged<CashShiftUiState>;
            shell.Session.Operator.Changed -= OnChanged<OperatorUiState>;
            shell.Models.StationSet.State.Changed -= OnChanged<StationSetUiState>;
        };
    }

    /// <summary>
    /// The event payload is ignored because Render reads every value from the stores itself.
    /// BeginInvoke queues the render on the view's dispatcher, so each change queues one full
    /// rebuild.
    /// </summary>
    private void OnChanged<T>(T _) => Dispatcher.BeginInvoke(Render);
    private void Close() => _shell.Close(this);

    private Button Item(string label, string? testId, Action run, ButtonKind kind = ButtonKind.Normal)
    {
        // The sheet closes before run, so whatever the action opens replaces the menu rather than
        // stacking under it.
        var b = Ux.Button(label, testId, () => { Close(); run(); }, kind);
        b.HorizontalAlignment = HorizontalAlignment.Stretch;   // Align-start fills the panel
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.Margin = new Thickness(0, 0, 0, 8);
        return b;
    }

    private void Render()
    {
        var s = _shell.Session;
        var models = _shell.Models;
        // Everything is rebuilt, so buttons and handlers from the previous render are simply
        // dropped.
        _col.Children.Clear();

        var taking = _shell.Taking;
        if (taking is not null)
            _col.Children.Add(Item(PosAppStrings.PosNewOrder, null, taking.NewTicket, ButtonKind.Primary));
        // The label is the shift title plus a chip chosen from the current state. For example,
        // with no open shift it reads "<title> · <closed chip>".
        var open = models.Shift.State.Value.HasOpenShift;
        _col.Children.Add(Item(PosAppStrings.PosShiftManagement + " · " + (open ? PosAppStrings.PosShiftOpenedAt : PosAppStrings.PosShiftClosedChip),
            Ux.Id("open-cash-shift"), () => _shell.OpenCashShift(readOnly: false)));
        _col.Children.Add(Item(PosAppStrings.PosReceiptsHistory, Ux.Id("open-receipts"), _shell.OpenReceipts));
        // Service fiscals: last-receipt reprint + KKT copy.
        _col.Children.Add(Item("🧾 " + PosAppStrings.ServiceLastReceipt, Ux.Id("pos-last-receipt"), () => _ = models.Receipts.PrintLastAsync()));
        _col.Children.Add(Item("🧾 " + PosAppStrings.ServiceKktCopy, Ux.Id("pos-kkt-copy"), () => _ = models.Receipts.PrintKktCopyAsync()));
        // Tips declaration.
        _col.Children.Add(Item("💵 " + PosAppStrings.ServiceTipsBtn, Ux.Id("pos-tips-declare"), _shell.OpenTipDeclare));
        // Shift change.
        _col.Children.Add(Item("⏱ " + PosAppStrings.ServiceShiftChangeBtn, Ux.Id("pos-shift-change"), _shell.OpenShiftChange));
        // Resume a held ticket.
        if (_shell.Taking is PosTaking reg)
            _col.Children.Add(Item(OpenBillsView.MenuLabel(reg), Ux.Id("open-open-bills"), _shell.OpenOpenBills));
        _col.Children.Add(Item("🛍 " + PosAppStrings.PosOnlineOrders, Ux.Id("open-online-orders"),
            () => _shell.OpenOnlineOrders(takeMode: true)));
        _col.Children.Add(Item(PosAppStrings.StoredValueDebtRepayAction, Ux.Id("open-debt-repay"), () => _ = models.Standalone.OpenDebtRepayAsync()));
        _col.Children.Add(Item("🎁 " + PosAppStrings.StoredValueGcSellAction, Ux.Id("open-gc-sale"), () => _ = models.Standalone.OpenGiftCardSaleAsync()));
        // Hall-maintenance access — hall admins only.
        if (s.CanHallAdmin) _col.Children.Add(Item("🗺 " + PosAppStrings.PosHallPanelTitle, Ux.Id("open-hall-panel"), _shell.OpenHall));
        // Kitchen screen switchboard: only when visible for this station.
        if (models.StationSet.Visible)
            _col.Children.Add(Item("🗂 " + PosAppStrings.WinStationSetTitle, Ux.Id("pos-kds-station-set"), _shell.OpenStationSet));
        // When an operator is set, the button shows their name and an extra reset entry follows.
        // Otherwise it offers the PIN switch.
        var op = s.Operator.Value.Operator;
        _col.Children.Add(Item(op is not null ? PosAppStrings.PosOperatorChipLabel(op.Name) : PosAppStrings.PosPinSwitchTitle,
            Ux.Id("switch-operator"), models.Operator.OpenSwitch));
        if (op is not null)
            _col.Children.Add(Item(PosAppStrings.PosOperatorReset, null, models.Operator.Reset));
        // Station-offline emergency register.
        if (s.Autonomy.Station is not null)
            _col.Children.Add(Item(PosAppStrings.AutonomyMenuEntry, Ux.Id("open-autonomy"), _shell.OpenAutonomy));

        // The segmented pickers below write straight into this prefs object through SetView.
        var prefs = s.Prefs;
        // Segmented pickers — buttons instead of dropdowns.
        _col.Children.Add(Ux.Section(PosAppStrings.PosViewLabel));
        _col.Children.Add(Ux.Segmented(Ux.Id("pos-view-toggle"), PosAppStrings.PosViewLabel, new[]
        {
            (PosAppStrings.PosViewList,  prefs.Layout == PosLayout.List,  (Action)(() => SetView(() => prefs.Layout = PosLayout.List))),
            (PosAppStrings.PosViewTiles, prefs.Layout == PosLayout.Tiles, (Action)(() => SetView(() => prefs.Layout = PosLayout.Tiles)))
        }));
        _col.Children.Add(Ux.Section(PosAppStrings.PosModeLabel));
        _col.Children.Add(Ux.Segmented(Ux.Id("pos-mode-toggle"), PosAppStrings.PosModeLabel, new[]
        {
            (PosAppStrings.PosModeTable,   prefs.ServiceMode == PosServiceMode.Table,   (Action)(() => SetView(() => prefs.ServiceMode = PosServiceMode.Table))),
            (PosAppStrings.PosModeCounter, prefs.ServiceMode == PosServiceMode.Counter, (Action)(() => SetView(() => prefs.ServiceMode = PosServiceMode.Counter)))
        }));
        _col.Children.Add(Ux.Section(PosAppStrings.PosCategoryNavLabel));
        _col.Children.Add(Ux.Segmented(Ux.Id("pos-category-nav-toggle"), PosAppStrings.PosCategoryNavLabel, new[]
        {
            (PosAppStrings.PosCategoryNavStrip, prefs.CategoryNav != PosCategoryNavMode.Drill, (Action)(() => SetView(() => prefs.CategoryNav = PosCategoryNavMode.Strip))),
            (PosAppStrings.PosCategoryNavDrill, prefs.CategoryNav == PosCategoryNavMode.Drill, (Action)(() => SetView(() => prefs.CategoryNav = PosCategoryNavMode.Drill)))
        }));

        _col.Children.Add(Ux.Section(PosAppStrings.PosRegisterNameLabel));
        _col.Children.Add(RegisterName(s));

        _col.Children.Add(Ux.Section(PosAppStrings.AppBridgeSection));
        _col.Children.Add(new BridgeSettingsView(s.Bridge));

        _col.Children.Add(Appearance());

        // Sign-out is built without Item, so it keeps its own left alignment and a 16-unit top
        // gap, and it closes the sheet before signing out without awaiting.
        var so = Ux.Button(PosAppStrings.AppSignOut, null, () => { Close(); _ = _shell.Window.SignOutAsync(); }, ButtonKind.Danger);
        so.HorizontalAlignment = HorizontalAlignment.Left;
        so.Margin = new Thickness(0, 16, 0, 8);
        _col.Children.Add(so);
        // The role is appended only when it is not blank. For example, name "Ana" with role ""
        // gives just "Ana", and with role "Cashier" gives "Ana · Cashier".
        if (s.Me.Value is StaffIdentity me)
            _col.Children.Add(Ux.Muted(me.Name + (string.IsNullOrWhiteSpace(me.Role) ? "" : " · " + me.Role)));
        _col.Children.Add(Ux.Caption(PosWindow.AppTitle + " " + Program.Version));
    }

    private static UIElement RegisterName(PosSession s)
    {
        // Editable register name: saved on each change.
        var box = Ux.Input(Ux.Id("pos-register-name"), PosAppStrings.PosRegisterNameLabel, s.Prefs.RegisterName ?? "");
        box.ToolTip = PosAppStrings.PosRegisterNamePlaceholder;
        var saved = Ux.Caption("✓ " + PosAppStrings.PosRegisterNameSaved);
        saved.Visibility = Visibility.Collapsed;
        AutomationProperties.SetAutomationId(saved, "pos-register-name-saved");
        // Every keystroke saves the full text immediately. The tick caption stays visible from the
        // first edit until the next Render, which recreates it collapsed.
        box.TextChanged += (_, _) => { s.SetRegisterName(box.Text); saved.Visibility = Visibility.Visible; };
        // The hint falls back to a dash when the computer name is null.
        return Ux.Column(4, box, saved, Ux.Caption(PosAppStrings.PosRegisterNameHint(PosSession.ComputerName ?? "—")));
    }

    /// <summary>View-settings change: apply it, notify the shell and re-render the menu.</summary>
    private void SetView(Action apply)
    {
        // The setting is applied first so that both the shell and the new render see the updated
        // value.
        apply();
        _shell.NotifyViewSettingsChanged();
        // Re-rendering is what moves the segmented highlight to the option just picked.
        Render();
    }

    /// <summary>Theme / size / language pickers for the till — own store; the
    /// language switch re-shows the current screen so every surface re-reads the strings.</summary>
    private UIElement Appearance()
    {
        // These preferences live in the window's own store, separate from the session prefs used
        // above.
        var store = _shell.Window.UiPreferences;
        var cur = store.Load();
        // Each picker's position is cast straight from the enum, so the label order must follow
        // the enum values. Combo clamps an out-of-range value to the nearest end.
        var theme = Combo(new[] { UiStrings.ThemeSystem, UiStrings.ThemeLight, UiStrings.ThemeDark }, (int)cur.Theme);
        var size = Combo(new[] { UiStrings.SizeNormal, UiStrings.SizeLarger }, (int)cur.Density);
        var lang = new ComboBox { MinWidth = 260, Margin = new Thickness(0, 0, 0, 10), HorizontalAlignment = HorizontalAlignment.Left };
        lang.Items.Add(new ComboBoxItem { Content = UiStrings.LanguageSystem, Tag = null });
        foreach (var l in GarvoraLanguages.All) lang.Items.Add(new ComboBoxItem { Content = l.Name, Tag = l.Code });
        var code = cur.Language;
        // Index 0 is the "system" entry, so a stored language sits one past its position in
        // GarvoraLanguages.All. A code not found there gives FindIndex -1, so the box falls back
        // to 0 ("system").
        lang.SelectedIndex = code is null ? 0 : Array.FindIndex(GarvoraLanguages.All, l => l.Code == code) + 1;
        void Apply()
        {
            // SelectedIndex is -1 when nothing is selected, and Math.Max turns that into the first
            // option. A null Tag, as on the "system" item, stores no language.
            var next = new UiPreferences((ThemeChoice)Math.Max(0, theme.SelectedIndex), (UiDensity)Math.Max(0, size.SelectedIndex),
                (lang.SelectedItem as ComboBoxItem)?.Tag as string);
            // The language is compared with the stored value before saving. A theme-only change,
            // for example, saves and applies without re-showing the screen.
            var reShell = next.Language != store.Load().Language;
            store.Save(next);
            GarvoraTheme.Apply(next);
            if (reShell)
            {
                GarvoraLanguage.SetOverride(next.Language);
                // The current screen is rebuilt, not awaited, so it re-reads its strings under the
                // new language override.
                _ = _shell.Window.ShowCurrentAsync();
            }
        }
        // The handlers are attached after the initial SelectedIndex values are set, so building
        // the pickers does not itself call Apply.
        theme.SelectionChanged += (_, _) => Apply();
        size.SelectionChanged += (_, _) => Apply();
        lang.SelectionChanged += (_, _) => Apply();
        return Ux.Column(4,
            Ux.Section(UiStrings.ThemeTitle), theme,
            Ux.Section(UiStrings.SizeTitle), size,
            Ux.Section(UiStrings.LanguageTitle), lang,
            Ux.Caption(UiStrings.LanguageHint));
    }

    private static ComboBox Combo(string[] items, int selected)
    {
        var c = new ComboBox { MinWidth = 260, Margin = new Thickness(0, 0, 0, 10), HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var i in items) c.Items.Add(i);
        // Clamp keeps the index in range. For example, a stored value of 5 with two items selects
        // index 1.
        c.SelectedIndex = Math.Clamp(selected, 0, items.Length - 1);
        return c;
    }
}
