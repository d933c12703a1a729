/*
 * Prints a WiFi slip for one location. The dialog prefills the network name and password from the
 * location's saved credentials and lets both be edited. The Print button and Enter both go through
 * PrintAsync, which validates, saves, prints and then closes the sheet. A busy flag ignores a
 * second print request while one is running. Any edit clears the error banner left by a failed
 * validation.
 */
using System;
using System.Threading.Tasks;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money.Paper;
using Garvora.UI.Input;
using WinInput = System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DravaTra.App.Screens;

// PRINT DOCUMENTS · WIFI SLIP DIALOG (pos.print-docs.wifi-slip).
// Shows the location's saved WiFi network name and password, prefilled and editable for this
// slip, with a "remember" toggle that governs only whether the edited credentials are saved.
public sealed class PrintDocsWifiSlip : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly string _locationId;
    private readonly PosPrintDocsWords _w;
    private readonly TextBox _ssid;
    private readonly TextBox _password;
    private readonly ContentControl _error;
    /// <summary>
    /// Starts on, matching the chip's initial state. The chip's tap handler only flips this field,
    /// and PrintAsync reads it when saving.
    /// </summary>
    private bool _remember = true;
    /// <summary>
    /// Set from a passed validation until the print call finishes, so a repeated Enter or button
    /// tap in that window does nothing.
    /// </summary>
    private bool _busy;

    // Opens for the location's saved WiFi, prefilled and editable.
    public static void Open(PosShell shell, string locationId)
    {
        shell.Open(new PrintDocsWifiSlip(shell, locationId), "pos-wifi-dialog", SheetPlacement.Center, 460);
    }

    internal PrintDocsWifiSlip(PosShell shell, string locationId)
    {
        _error = new ContentControl { IsTabStop = false, Focusable = false };
        _shell = shell;
        _locationId = locationId;
        _w = new PosPrintDocsWords(shell.Session.Locale);
        // May be null when the location has nothing saved, in which case both boxes start empty.
        var credentials = PosPrintDocsModels.Wifi(shell.Session, locationId);
        _ssid = Ux.Input("pos-wifi-ssid", _w.WifiSsid, credentials?.Ssid ?? "");
        _password = Ux.Input("pos-wifi-password", _w.WifiPassword, credentials?.Password ?? "");
        // Editing either field removes a shown validation banner, so the error never outlives the
        // text it described.
        _ssid.TextChanged += (_, _) => _error.Content = null;
        _password.TextChanged += (_, _) => _error.Content = null;
        var remember = Ux.Chip(_w.WifiRemember, _remember, "pos-wifi-remember", () => _remember = !_remember);
        remember.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

        var body = new StackPanel();
        body.Children.Add(Ux.Caption(_w.WifiSsid));
        body.Children.Add(_ssid);
        body.Children.Add(Ux.Caption(_w.WifiPassword));
        body.Children.Add(_password);
        remember.Margin = new System.Windows.Thickness(0, 10, 0, 0);
        body.Children.Add(remember);
        body.Children.Add(_error);

        var actions = PosSheet.Actions(
            Ux.Button(_w.WifiCancel, "pos-wifi-cancel", () => _shell.Close(this)),
            Ux.Button(_w.WifiPrint, "pos-wifi-print", () => _ = PrintAsync(), ButtonKind.Primary));
        Content = PosSheet.Frame(_w.WifiTitle, body, () => _shell.Close(this), "pos-wifi-dialog", actions);
        AutomationProperties.SetName(this, _w.WifiTitle);
        // Focus the network name once the sheet opens.
        Loaded += (_, _) => Dispatcher.BeginInvoke(new Func<bool>(() => _ssid.Focus()));
    }

    private async Task PrintAsync()
    {
        if (_busy) return;
        var ssid = _ssid.Text ?? "";
        var password = _password.Text ?? "";
        // Invalid input shows the banner and leaves the sheet open, with nothing saved or printed.
        if (!WifiSlipPaper.Valid(ssid, password))
        {
            _error.Content = Ux.Banner(_w.WifiInvalid, BannerTone.Error, "pos-wifi-error");
            return;
        }
        _busy = true;
        // Saving runs before printing. With remember off, the network name goes in as null while
        // the password is still passed. The slip prints the typed values either way.
        PosPrintDocsModels.SaveWifi(_shell.Session, _locationId, _remember ? ssid.Trim() : null, password);
        // The finally clears the busy flag even if printing throws. The sheet closes only after
        // the print call returns normally.
        try { await PosPaperDocs.WifiAsync(_shell.Session, _locationId, ssid, password); }
        finally { _busy = false; }
        _shell.Close(this);
    }

    public bool OnBack() { _shell.Close(this); return true; }
    public bool OnEnter() { _ = PrintAsync(); return true; }
    public void OnClosed() { }
}
