/*
 * Builds a centered, read-only sheet that shows the register's name, location and type words, plus
 * a remote-support code with its device handle under it. The constructor wires a SupportCodeClient
 * into a PosAboutCode, and the code is then filled in two passes: the cached value first, then a
 * freshly loaded one. Every result goes through Show, which renders it and keeps it in _line.
 * ShowFullscreen reads _line to lay a very large copy of the code over the layer from
 * PosIdentifyHost.LayerOf. OnBack and OnClosed remove that overlay, and OnClosed also sets _closed
 * so a late fresh result is ignored.
 */
using System;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Remote.Identify;
using Garvora.Core.Support;

namespace DravaTra.App.Views.Identify;

/// <summary>
/// App → Other → Information: the device's must-learn facts on a read-only sheet —
/// name, location and type words, the offline remote-support Code as a big glanceable
/// number, and the Device handle under it. When there is no account or no device an
/// explained warning line shows below the code. Numbers and identity read in the numeric
/// face (accent for the device) at glance size; explanation stays in body.
/// </summary>
public sealed class PosAboutView : System.Windows.Controls.UserControl, IPosSheet
{
    /// <summary>Menu-row automation id (App → Other → Information).</summary>
    public const string MenuTestId = "pos-menu-about";

    /// <summary>The sheet's automation identity and router route (PosSheet.SheetOf).</summary>
    public const string SheetId = "pos-about";

    public const string Route = "pos-about";

    /// <summary>
    /// These ids go on single elements for automation; the fullscreen copy gets only
    /// FullscreenViewId, and its hint carries no id.
    /// </summary>
    private const string NameTestId = "pos-about-name";
    private const string LocationTestId = "pos-about-location";
    private const string TypeTestId = "pos-about-type";
    private const string CodeTestId = "pos-about-code";
    private const string DeviceTestId = "pos-about-code-device";
    private const string HintTestId = "pos-about-code-hint";
    private const string OfflineTestId = "pos-about-offline";
    private const string FullscreenTestId = "pos-about-fullscreen";
    private const string FullscreenViewId = "pos-about-fullscreen-view";
    private const string CloseTestId = "pos-about-close";
    private readonly PosShell _shell;
    private readonly PosAboutCode _code;
    private readonly System.Windows.Controls.TextBlock _codeText;
    private readonly System.Windows.Controls.TextBlock _deviceText;
    private readonly System.Windows.Controls.ContentControl _offline;
    private readonly System.Windows.Controls.Button _fullscreen;
    /// <summary>
    /// Starts as an empty line, so the sheet has something to render before any load and fullscreen
    /// stays off.
    /// </summary>
    private PosSupportLine _line = new("");
    /// <summary>
    /// Non-null only while the fullscreen overlay sits in the layer; it also stops a second overlay
    /// from being opened.
    /// </summary>
    private System.Windows.UIElement? _full;
    /// <summary>
    /// Set only by OnClosed and checked only before showing the fresh result.
    /// </summary>
    private bool _closed;

    private PosAboutView(PosShell shell)
    {
        // The code and device blocks are built before the body so that Show can write into them
        // from the constructor on.
        _codeText = new System.Windows.Controls.TextBlock
        {
            TextWrapping = System.Windows.TextWrapping.Wrap,
            FontWeight = System.Windows.FontWeights.Bold,
            FontSize = 34,
        };
        _deviceText = new System.Windows.Controls.TextBlock { FontWeight = System.Windows.FontWeights.Bold, FontSize = 26 };
        _offline = new System.Windows.Controls.ContentControl { Focusable = false };
        _shell = shell;
        var s = shell.Session;
        // The client's account key comes through a delegate, so it is read from the sessions each
        // time it is needed, not captured here.
        var ep = Garvora.RemoteSession.Coordinator.SessionEndpoints.For(s.Auth.Sessions);
        var client = new Garvora.Auth.Account.SupportCodeClient(
            s.Auth.Http,
            System.IO.Path.Combine(s.DataRoot, "remote-support-code.json"),
            ep.ApiBase,
            ep.Token,
            ep.Origin,
            () => s.Auth.Sessions.CacheAccountKey);
        // LocationId prefers the location on the value being taken and falls back to the session's
        // current one; the lambda is evaluated only when it is called.
        _code = new PosAboutCode(
            new PosAboutSources
            {
                DeviceId = s.DeviceId,
                CachedCode = client.Cached,
                LoadCode = client.LoadAsync,
                OwnerId = async ct => await s.Auth.Sessions.CurrentOwnerIdAsync(ct),
                LocationId = () =>
                    s.Controller.Taking.Value.Location?.Id ?? s.CurrentLocation?.Id,
            });
        // Same preference as LocationId, but read once here, so the name shown does not follow a
        // later change of location.
        var location = s.Controller.Taking.Value.Location ?? s.CurrentLocation;
        var body = Ux.Column(6);
        body.Children.Add(Field(PosAppStrings.IdentifyAboutName, s.Actions.Register?.DeviceName ?? "—", NameTestId));
        body.Children.Add(Field(PosAppStrings.IdentifyAboutLocation, location?.DisplayName ?? "—", LocationTestId));
        body.Children.Add(Field(PosAppStrings.IdentifyAboutType, TypeWords(s.DeviceReport.Current.Value), TypeTestId));
        var codeHeading = Ux.Section(PosAppStrings.IdentifyAboutCode);
        codeHeading.Margin = new System.Windows.Thickness(0, 14, 0, 0);
        body.Children.Add(codeHeading);
        // Resource references rather than fixed values, so a theme swap restyles the code without
        // rebuilding the sheet.
        _codeText.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        _codeText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.TextPrimary");
        AutomationProperties.SetAutomationId(_codeText, CodeTestId);
        body.Children.Add(_codeText);
        _deviceText.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        _deviceText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.Accent");
        AutomationProperties.SetAutomationId(_deviceText, DeviceTestId);
        // The row's first child is centered beside the device text with a 10-unit gap to its
        // right.
        var deviceRow = Ux.Row(Ux.Caption(PosAppStrings.IdentifyAboutCodeDevice), _deviceText);
        ((System.Windows.FrameworkElement)deviceRow.Children[0]).VerticalAlignment = System.Windows.VerticalAlignment.Center;
        ((System.Windows.FrameworkElement)deviceRow.Children[0]).Margin = new System.Windows.Thickness(0, 0, 10, 0);
        body.Children.Add(deviceRow);
        var hint = Ux.Caption(PosAppStrings.IdentifyAboutCodeHint);
        AutomationProperties.SetAutomationId(hint, HintTestId);
        body.Children.Add(hint);
        body.Children.Add(_offline);
        _fullscreen = Ux.Button(
            PosAppStrings.IdentifyAboutFullscreen,
            Ux.Id(FullscreenTestId),
            ShowFullscreen,
            ButtonKind.Primary);
        // The code is readable back but not a send target: keyboard and scanner never
        // type into it and nothing clears it, so a scan with no field open is inert.
        Content = PosSheet.Frame(
            PosAppStrings.IdentifyAboutTitle,
            body,
            () => shell.Close(this),
            SheetId,
            _fullscreen,
            CloseTestId,
            swallowTyping: true,
            closeOnOutside: true);
        // Renders the empty starting line: the code reads "—" and the fullscreen button is
        // disabled until a non-empty code arrives.
        Show(_line);
        // The load starts on each Loaded event, so it runs after the sheet is in the tree rather
        // than inside the constructor.
        Loaded += async (_, _) => await LoadAsync();
    }

    public static void Open(PosShell shell)
        => shell.Open(new PosAboutView(shell), SheetId, SheetPlacement.Center, 560);

    /// <summary>Cached first, then the account's current code.</summary>
    private async System.Threading.Tasks.Task LoadAsync()
    {
        // Any exception but OutOfMemoryException, from either load, is logged by type name only;
        // the sheet keeps whatever it last showed.
        try
        {
            // The cached result is shown without the _closed check; only the slower fresh load is
            // guarded.
            Show(await _code.CachedAsync());
            var fresh = await _code.LoadAsync();
            if (!_closed)
            {
                Show(fresh);
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            _shell.Session.Log.Info("pos.identify", $"about code error={e.GetType().Name}");
        }
    }

    private void Show(PosSupportLine line)
    {
        _line = line;
        // An empty code is drawn as "—"; for example a line with Text "" and Device null shows "—"
        // in both places.
        _codeText.Text = line.Text.Length > 0 ? line.Text : "—";
        _deviceText.Text = line.Device ?? "—";
        // The warning shows when the account is missing or there is no device handle; otherwise
        // the slot is cleared.
        _offline.Content = line.AccountMissing || line.Device is null
            ? Ux.Banner(PosAppStrings.IdentifyAboutOffline, BannerTone.Warning, OfflineTestId)
            : null;
        // Fullscreen is offered only when there is a code to enlarge.
        _fullscreen.IsEnabled = line.Text.Length > 0;
        // The automation name gets the raw text, which is empty rather than "—" when there is no
        // code.
        AutomationProperties.SetName(_codeText, line.Text);
    }

    /// <summary>The howto's hand-off: the code, very large, tap-anywhere-to-back.
    /// Pure client-side — no network, no cache read, no sync.</summary>
    private void ShowFullscreen()
    {
        // Returns early when an overlay is already open or there is no code to show.
        if (_full is not null || _line.Text.Length == 0)
        {
            return;
        }
        // Without a layer to host it, the button does nothing.
        var layer = PosIdentifyHost.LayerOf(_shell);
        if (layer is null)
        {
            return;
        }
        var code = new System.Windows.Controls.TextBlock
        {
            Text = _line.Text,
            FontWeight = System.Windows.FontWeights.Bold,
            TextAlignment = System.Windows.TextAlignment.Center,
        };
        code.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        code.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.TextPrimary");
        var device = new System.Windows.Controls.TextBlock
        {
            Text = _line.Device ?? "",
            FontWeight = System.Windows.FontWeights.Bold,
            TextAlignment = System.Windows.TextAlignment.Center,
        };
        device.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        device.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.Accent");
        var panel = new System.Windows.Controls.StackPanel
        {
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(32),
        };
        // DownOnly lets the Viewbox shrink the code to fit the width, within 260 units of height,
        // but never scale it up.
        panel.Children.Add(new System.Windows.Controls.Viewbox
        {
            Child = code,
            StretchDirection = System.Windows.Controls.StretchDirection.DownOnly,
            MaxHeight = 260,
        });
        // The device block is built either way but is added only when a device handle exists.
        if (_line.Device is not null)
        {
            panel.Children.Add(new System.Windows.Controls.Viewbox
            {
                Child = device,
                StretchDirection = System.Windows.Controls.StretchDirection.DownOnly,
                MaxHeight = 140,
                Margin = new System.Windows.Thickness(0, 24, 0, 0),
            });
        }
        var hint = Ux.Caption(PosAppStrings.IdentifyAboutCodeHint);
        hint.TextAlignment = System.Windows.TextAlignment.Center;
        hint.Margin = new System.Windows.Thickness(0, 24, 0, 0);
        panel.Children.Add(hint);
        var bg = new System.Windows.Controls.Border { Child = panel };
        bg.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Pos.BgApp");
        var view = Ux.Group(FullscreenViewId, bg, _line.Text);
        view.Focusable = true;
        view.Cursor = Cursors.Hand;
        // Marking the preview event handled keeps the same release from reaching other handlers
        // once the overlay is dismissed.
        view.PreviewMouseLeftButtonUp += (_, e) => { e.Handled = true; HideFullscreen(); };
        view.PreviewTouchUp += (_, e) => { e.Handled = true; HideFullscreen(); };
        view.PreviewKeyDown += (_, e) =>
        {
            // Only these three keys dismiss the overlay; other keys pass through unhandled.
            if (e.Key is Key.Escape or Key.Enter or Key.Space)
            {
                e.Handled = true;
                HideFullscreen();
            }
        };
        // _full is set before the overlay goes into the layer, and focus moves to the overlay so
        // its key handler gets key presses.
        _full = view;
        layer.Children.Add(view);
        view.Focus();
    }

    private void HideFullscreen()
    {
        var view = _full;
        if (view is null)
        {
            return;
        }
        // Cleared first, so a repeated call, such as OnClosed after OnBack, returns early.
        _full = null;
        (VisualTreeHelperParent(view) as System.Windows.Controls.Panel)?.Children.Remove(view);
        // Focus goes back to the button that opened the overlay.
        _fullscreen.Focus();
    }

    private static System.Windows.DependencyObject? VisualTreeHelperParent(System.Windows.DependencyObject d)
        => System.Windows.Media.VisualTreeHelper.GetParent(d);

    /// <summary>Platform word first, then the touch state when the device reports one:
    /// "Windows · Touch input enabled". Computed once, here, from the held value.</summary>
    private static string TypeWords(System.Text.Json.Nodes.JsonObject device)
    {
        // Yields null when the device object is null or "form" is missing or not a string.
        var form = device?["form"] as System.Text.Json.Nodes.JsonValue is
            { } v && v.TryGetValue<string>(out var s) ? s : null;
        // For example, form "touch" yields "Windows · " followed by WinTouchStateTouch, while an
        // unknown or missing form yields just "Windows".
        var touch = form switch
        {
            "touch" => PosAppStrings.WinTouchStateTouch,
            "desktop" => PosAppStrings.WinTouchStateDesktop,
            _ => null,
        };
        return touch is null ? "Windows" : $"Windows · {touch}";
    }

    /// <summary>One label/value pair; the value carries the read-section's automation id
    /// so the existing register-info contract is unchanged.</summary>
    private static System.Windows.UIElement Field(string label, string value, string testId)
    {
        var caption = Ux.Caption(label);
        var valueBlock = Ux.Text(value, "Garvora.Text.Body", null, true, true);
        AutomationProperties.SetAutomationId(valueBlock, testId);
        // The caption sits directly above the value, with no spacing between them.
        return Ux.Column(0, caption, valueBlock);
    }

    /// <summary>Back peels the maximized code first; a second press falls through to
    /// sheet close — two layers, two steps.</summary>
    public bool OnBack()
    {
        // False tells the caller nothing was peeled, so back goes on to close the sheet.
        if (_full is null)
        {
            return false;
        }
        HideFullscreen();
        return true;
    }

    public void OnClosed()
    {
        // Set before the overlay is removed, so a fresh load that finishes later skips Show.
        _closed = true;
        HideFullscreen();
    }
}
