/*
 * Lets a station choose where its pre-check prints: either a by-role option that clears the saved
 * receipt printer, or one specific printer target. A checkbox sets whether to ask on each
 * pre-check. The constructor builds the fixed layout once, and only the option list in _list is
 * rebuilt. Render rebuilds it and rereads the stored preference each time, so every Save shows at
 * once. The location's printers load after the control is loaded and fill _printers.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Garvora.Orders.Bill;
using DravaTra.Taking;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

/// <summary>Per-device setting: which printer this station prints the pre-check to.</summary>
public sealed class DevicePrinterView : UserControl
{
    readonly PosSession _s;
    readonly string _locationId;
    readonly PosPrintRoutingTexts _t;
    readonly StackPanel _list = new();
    /// <summary>
    /// Null means the load has not finished; an empty list means the load failed or the location
    /// has no printers.
    /// </summary>
    IReadOnlyList<LocationPrinter>? _printers;

    public DevicePrinterView(PosSession s, string locationId)
    {
        _s = s;
        _locationId = locationId;
        _t = PosPrintRoutingTexts.For(s.Locale);
        var hint = Ux.Caption(_t.DeviceHint);
        hint.TextWrapping = TextWrapping.Wrap;
        // Both this checkbox and every option built in Render are disabled when the location id is
        // blank.
        var ask = new CheckBox
        {
            Content = new TextBlock { Text = _t.AskOnPrecheck, TextWrapping = TextWrapping.Wrap },
            IsChecked = PosBillPrinters.Pref(s, locationId).AskOnPrecheck,
            IsEnabled = !string.IsNullOrWhiteSpace(locationId),
            Margin = new Thickness(0, 6, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        GarvoraTheme.TouchTarget(ask);
        AutomationProperties.SetAutomationId(ask, "pos-device-printer-ask");
        AutomationProperties.SetName(ask, _t.AskOnPrecheck);
        // The preference is reread at click time, so only AskOnPrecheck changes and the saved
        // receipt printer is kept.
        ask.Click += (_, _) => Save(PosBillPrinters.Pref(_s, _locationId) with { AskOnPrecheck = ask.IsChecked == true });
        var askHint = Ux.Caption(_t.AskOnPrecheckHint);
        askHint.TextWrapping = TextWrapping.Wrap;
        Content = Ux.Group("pos-device-printer", Ux.Column(4, Ux.Section(_t.DeviceTitle), hint,
            Ux.Group("pos-device-printer-select", _list, _t.DeviceTitle), ask, askHint), _t.DeviceTitle);
        // Rendering first shows the by-role option and the loading caption at once; the load
        // renders again when it finishes.
        Loaded += (_, _) => { Render(); _ = LoadAsync(); };
    }

    async Task LoadAsync()
    {
        // Cancellation through the session lifetime leaves the list as it is; any other failure
        // shows an empty list with the error text below it.
        try { _printers = await PosBillPrinters.ListAsync(_s, _locationId, _s.Life); }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            _printers = Array.Empty<LocationPrinter>();
            Render();
            _list.Children.Add(Ux.Caption(ex.Message));
            return;
        }
        Render();
    }

    void Save(DevicePrinterPref pref)
    {
        PosBillPrinters.SetPref(_s, _locationId, pref);
        Render();
    }

    void Render()
    {
        _list.Children.Clear();
        var pref = PosBillPrinters.Pref(_s, _locationId);
        var hasLoc = !string.IsNullOrWhiteSpace(_locationId);
        var byRole = Ux.ListItem(_t.DeviceByRole, "pos-device-printer-option-role", () => Save(pref with { Receipt = null }),
            pref.Receipt == null);
        byRole.IsEnabled = hasLoc;
        _list.Children.Add(Ux.Wide(byRole));
        var printers = _printers ?? Array.Empty<LocationPrinter>();
        var targets = new List<PrinterTarget>(printers.Select(p => p.Target));
        var saved = pref.Receipt;
        // A saved printer missing from the loaded list is still shown, first, so the current
        // choice stays visible and selected.
        if (saved is not null && !targets.Any(p => PrinterGroups.SamePrinter(p, saved)))
            targets.Insert(0, saved);
        foreach (var p in targets)
        {
            var target = p;
            var label = PosBillPrinters.Label(p, printers, _t.Offline);
            // A target is marked offline only once printers have loaded and at least one exists,
            // so nothing gets this mark while loading.
            if (printers.Count > 0 && !printers.Any(a => PrinterGroups.SamePrinter(a.Target, p)))
                label += " · " + _t.Offline;
            var option = Ux.ListItem(label, "pos-device-printer-option-" + p.DeviceId,
                () => Save(pref with { Receipt = target }), PrinterGroups.SamePrinter(pref.Receipt, p));
            option.IsEnabled = hasLoc;
            _list.Children.Add(Ux.Wide(option));
        }
        if (_printers == null) _list.Children.Add(Ux.Caption(_t.PickLoading));
        else if (printers.Count == 0) _list.Children.Add(Ux.Caption(_t.NoPrinters));
    }
}
