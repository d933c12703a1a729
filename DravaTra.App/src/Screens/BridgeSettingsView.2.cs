/*
 * Shows two bridge areas, a local install check and LAN pairing, each in its own panel that is
 * cleared and rebuilt from the bridge's observable values. On load the view subscribes to those
 * values, renders both areas and starts a local probe; on unload it unsubscribes the same
 * handlers. Change signals are marshalled onto the dispatcher, so rendering runs on the UI thread
 * whatever thread raised them. The three text boxes live for the whole view and are moved into
 * each rebuilt LAN panel, so typed text and focus survive a rebuild. The pair or re-pair button
 * and its enable rule are rebuilt with the panel, and `UpdateGo` re-evaluates them on each
 * keystroke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Device.Bridge;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Card;
using BridgeFmt = Garvora.Device.Bridge.LanTls;

namespace DravaTra.App.Screens;

/// <summary>
/// Settings for the card terminal bridge: whether a bridge is installed on
/// this machine, and pairing with a bridge on the local network. Both areas
/// render the bridge's own state and rebuild when it changes.
/// </summary>
public sealed class BridgeSettingsView : UserControl
{
    private readonly PosBridge _bridge;
    private readonly TextBox _host;
    private readonly TextBox _port;
    private readonly TextBox _pin;
    /// <summary>
    /// Null whenever the current LAN state has no pair or re-pair button; `UpdateGo` then does
    /// nothing.
    /// </summary>
    private Button _go = null!;
    /// <summary>
    /// Enable rule for `_go`, captured per render so it checks only the fields that state's form
    /// shows.
    /// </summary>
    private Func<bool> _canGo = null!;

    public BridgeSettingsView(PosBridge bridge)
    {
        _bridge = bridge;
        _host = Ux.Input(Ux.Id("pos-bridge-host"), PosAppStrings.AppBridgeHostLabel, "");
        // An empty or out-of-range port is not blocked here; the pair action falls back to 9101
        // instead.
        _port = Ux.Input(null, PosAppStrings.AppBridgePortLabel, "9101", digitsOnly: true, maxLength: 5);
        _pin = Ux.Input(Ux.Id("pos-bridge-pin"), PosAppStrings.AppBridgePinLabel, "", digitsOnly: true, maxLength: 6);
        // The port box is not wired: `_canGo` never reads it, so port edits cannot change the
        // button state.
        _host.TextChanged += (_, _) => UpdateGo();
        _pin.TextChanged += (_, _) => UpdateGo();

        Content = Ux.Column(8,
            Ux.Section(PosAppStrings.WinBridgeLocalTitle),
            _local,
            Ux.Section(PosAppStrings.WinBridgeLanTitle),
            _lan);

        // Subscribing on Loaded and removing the same handlers on Unloaded keeps a detached view
        // from being rendered or held by the bridge's events. The first render shows current
        // values; the probe's outcome arrives later through the local change signals.
        Loaded += (_, _) =>
        {
            // Each signal rebuilds only the area it belongs to: the local
            // port and check for the local area, the rest for the LAN area.
            bridge.LocalPort.Changed += OnLocal;
            bridge.LocalChecked.Changed += OnLocal;
            bridge.Pair.Changed += OnLan;
            bridge.Flow.State.Changed += OnLan;
            bridge.TestResult.Changed += OnLan;
            bridge.Testing.Changed += OnLan;
            RenderLocal();
            RenderLan();
            // The returned task is not awaited; only the change events report the result.
            bridge.ProbeLocalAsync();
        };
        Unloaded += (_, _) =>
        {
            bridge.LocalPort.Changed -= OnLocal;
            bridge.LocalChecked.Changed -= OnLocal;
            bridge.Pair.Changed -= OnLan;
            bridge.Flow.State.Changed -= OnLan;
            bridge.TestResult.Changed -= OnLan;
            bridge.Testing.Changed -= OnLan;
        };
    }

    /// <summary>
    /// Generic, so one handler fits Changed events of any value type; the value is ignored and the
    /// whole area is queued for rebuild.
    /// </summary>
    private void OnLocal<T>(T _) => Dispatcher.BeginInvoke(RenderLocal);
    private void OnLan<T>(T _) => Dispatcher.BeginInvoke(RenderLan);

    // -- Local bridge -------------------------------------------------------

    // The bridge's store listing.
    private const string StoreUrl = "ms-windows-store://pdp/?productid=9NHRHF9M6S3G";
    private readonly StackPanel _local = new();
    private readonly StackPanel _lan = new();

    /// <summary>
    /// Three outcomes in order: a found port wins, then the pending placeholder until the first
    /// check finishes, then the missing warning with install and recheck buttons.
    /// </summary>
    private void RenderLocal()
    {
        _local.Children.Clear();
        var port = _bridge.LocalPort.Value;
        if (port is { } found)
        {
            _local.Children.Add(Ux.Banner(
                PosAppStrings.WinBridgeLocalFound(found), BannerTone.Success));
            return;
        }
        if (!_bridge.LocalChecked.Value)
        {
            _local.Children.Add(Ux.Muted("…"));
            return;
        }
        _local.Children.Add(Ux.Banner(PosAppStrings.WinBridgeLocalMissing, BannerTone.Warning));
        var install = Ux.Button(PosAppStrings.WinBridgeInstall, null, OpenStore,
            ButtonKind.Primary);
        var recheck = Ux.Button(PosAppStrings.WinBridgeLocalCheck, null,
            () => _bridge.ProbeLocalAsync());
        recheck.Margin = new Thickness(8, 0, 0, 0);
        var row = Ux.Row(install, recheck);
        row.Margin = new Thickness(0, 8, 0, 0);
        _local.Children.Add(row);
    }

    /// <summary>
    /// Opens the store link through the shell; the `Process` returned, if any, is disposed at once
    /// since nothing waits on it.
    /// </summary>
    private static void OpenStore()
    {
        // Swallow the launch failure — the recheck button is the standing
        // way out.
        try
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(StoreUrl) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception e)
            when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
        }
    }

    private void UpdateGo()
    {
        // Both are null after a render with no pair button, and before the first LAN render.
        if (_go is not null && _canGo is not null)
        {
            _go.IsEnabled = _canGo();
        }
    }

    private void RenderLan()
    {
        // Rebuilding the area knocks the cursor out of the field being typed
        // in. Rebuild anyway and give the focus back afterwards.
        var focused = Keyboard.FocusedElement as TextBox;
        RenderLanCore();
        UpdateGo();
        // `&&` binds tighter than `||`, so this reads as "focused is one of the three boxes";
        // focus elsewhere is left alone.
        if (focused is not null && ReferenceEquals(focused, _host) || focused is not null
            && ReferenceEquals(focused, _port) || focused is not null && ReferenceEquals(focused, _pin))
        {
            if (focused.Parent is not null)
            {
                // Queued at Input priority so focus is requested after the rebuilt children have
                // been added, not during the rebuild.
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input, () => focused.Focus());
            }
        }
    }

    /// <summary>
    /// Picks exactly one of four layouts: a pending fingerprint confirmation, an unpaired form, a
    /// changed-certificate re-pair form, or the paired status. Earlier branches return, so the
    /// confirmation outranks everything and a changed certificate outranks normal status.
    /// </summary>
    private void RenderLanCore()
    {
        _lan.Children.Clear();
        // Cleared before the branches so a state without a pair button leaves no stale button or
        // rule behind.
        _go = null!;
        _canGo = null!;
        var state = _bridge.Flow.State.Value;
        var pair = _bridge.Pair.Value;
        var err = PosBridge.ErrorText(state.Error);

        // Only the match and mismatch buttons are offered here; both are disabled while the flow
        // is busy.
        if (state.Confirm is { } p)
        {
            // The one moment this screen holds still for a decision. It has
            // paired only when the operator says the code matches.
            _lan.Children.Add(Ux.Text(PosAppStrings.AppBridgeFpTitle, "Garvora.Text.Body", null, true));
            _lan.Children.Add(Ux.Text(PosAppStrings.AppBridgeFpBody(p.ShortFingerprint),
                "Garvora.Text.Body"));
            var code = Ux.Text(p.ShortFingerprint, "Garvora.Text.Headline");
            code.FontFamily = new System.Windows.Media.FontFamily("Cascadia Mono, Consolas");
            _lan.Children.Add(code);
            if (err is not null)
            {
                _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
            }
            var no = Ux.Button(PosAppStrings.AppBridgeFpMismatch, Ux.Id("pos-bridge-fp-mismatch"),
                () => _bridge.ConfirmAsync(false), enabled: !state.Busy);
            var yes = Ux.Button(PosAppStrings.AppBridgeFpMatch, Ux.Id("pos-bridge-fp-match"),
                () => _bridge.ConfirmAsync(true), ButtonKind.Primary, enabled: !state.Busy);
            _lan.Children.Add(Gap(PosSheet.Actions(no, yes)));
            return;
        }

        if (pair is null)
        {
            _lan.Children.Add(Ux.Muted(PosAppStrings.AppBridgeNotPaired));
            _lan.Children.Add(Ux.Caption(PosAppStrings.AppBridgePairHint));
            _lan.Children.Add(Ux.Labeled(PosAppStrings.AppBridgeHostLabel, Enable(_host, !state.Busy)));
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var portBox = Ux.Labeled(PosAppStrings.AppBridgePortLabel, Enable(_port, !state.Busy));
            var pinBox = Ux.Labeled(PosAppStrings.AppBridgePinLabel, Enable(_pin, !state.Busy));
            pinBox.Margin = new Thickness(12, 4, 0, 4);
            Grid.SetColumn(pinBox, 1);
            row.Children.Add(portBox);
            row.Children.Add(pinBox);
            _lan.Children.Add(row);
            if (err is not null)
            {
                _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
            }
            // While busy the label becomes an ellipsis; enabling is left to `_canGo` through
            // `UpdateGo`.
            var go = Ux.Button(state.Busy ? "…" : PosAppStrings.AppBridgePairAction,
                Ux.Id("pos-bridge-pair"),
                () => _bridge.StartPairAsync(
                    _host.Text.Trim(),
                    int.TryParse(_port.Text, out var prt) && prt is > 0 and < 65536 ? prt : 9101,
                    _pin.Text),
                ButtonKind.Primary);
            go.HorizontalAlignment = HorizontalAlignment.Stretch;
            _go = go;
            _canGo = () => !_bridge.Flow.State.Value.Busy
                && !string.IsNullOrWhiteSpace(_host.Text)
                && _pin.Text.Length is >= 4 and <= 6;
            _lan.Children.Add(Gap(go));
            return;
        }

        // From here on a pairing exists and no confirmation is pending.
        _lan.Children.Add(Ux.Text(
            PosAppStrings.AppBridgePairedAt($"{pair.Host}:{pair.Port}"),
            "Garvora.Text.Body"));
        // A changed certificate is owned outright: nothing else on the screen
        // is offered until the replacement is accepted or the pairing leaves.
        var changed = state.CertChanged;
        if (changed is not null)
        {
            _lan.Children.Add(
                Ux.Banner(PosAppStrings.AppBridgeCertChanged, BannerTone.Error, Ux.Id("pos-bridge-cert-changed")));
            _lan.Children.Add(
                Ux.Caption(PosAppStrings.AppBridgeCertChangedBody(
                    BridgeFmt.ShortFingerprint(changed.Presented))));
            _lan.Children.Add(Ux.Labeled(PosAppStrings.AppBridgePinLabel, Enable(_pin, !state.Busy)));
            if (err is not null)
            {
                _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
            }
            // Re-pairs the stored host and port, so only a new PIN is asked for.
            var repair = Ux.Button(state.Busy ? "…" : PosAppStrings.AppBridgeRepairAction,
                Ux.Id("pos-bridge-repair"),
                () => _bridge.StartPairAsync(pair.Host, pair.Port, _pin.Text),
                ButtonKind.Primary);
            _go = repair;
            // Same PIN length rule as the first pairing, without a host check because the host is
            // already known.
            _canGo = () => !_bridge.Flow.State.Value.Busy && _pin.Text.Length is >= 4 and <= 6;
            var out1 = Ux.Button(PosAppStrings.AppBridgeUnpair, Ux.Id("pos-bridge-unpair"),
                _bridge.Unpair);
            _lan.Children.Add(Gap(PosSheet.Actions(out1, repair)));
            return;
        }

        // A pairing without a fingerprint is shown as insecure and coloured with the danger brush
        // below.
        var caption = pair.Fingerprint is not null
            ? PosAppStrings.AppBridgeSecure(BridgeFmt.ShortFingerprint(pair.Fingerprint))
            : PosAppStrings.AppBridgeInsecure;
        var cap = Ux.Caption(caption);
        if (pair.Fingerprint is null)
        {
            cap.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Danger.Brush");
        }
        _lan.Children.Add(cap);

        // A running test takes precedence over the last outcome; with
        // neither, no label is added.
        if (_bridge.Testing.Value)
        {
            _lan.Children.Add(Ux.Muted(PosAppStrings.AppBridgeTesting));
        }
        else if (_bridge.TestResult.Value is { } tested)
        {
            _lan.Children.Add(Ux.Muted(PosBridge.TestText(tested)));
        }
        var test = Ux.Button(PosAppStrings.AppBridgeTest, Ux.Id("pos-bridge-test"),
            () => _bridge.TestAsync(), enabled: !_bridge.Testing.Value);
        var forget = Ux.Button(PosAppStrings.AppBridgeUnpair, Ux.Id("pos-bridge-unpair"),
            _bridge.Unpair);
        _lan.Children.Add(Gap(PosSheet.Actions(forget, test)));
    }

    /// <summary>
    /// Besides setting the enabled flag, removes the element from a previous `Panel` parent. WPF
    /// allows only one logical parent, so without this a reused text box could not be placed into
    /// the rebuilt panel.
    /// </summary>
    private static T Enable<T>(T el, bool on) where T : UIElement
    {
        el.IsEnabled = on;
        if (el is FrameworkElement fe && fe.Parent is Panel old)
        {
            old.Children.Remove(fe);
        }
        return el;
    }

    /// <summary>
    /// Adds spacing above action rows; a non-`FrameworkElement` is returned unchanged.
    /// </summary>
    private static UIElement Gap(UIElement el)
    {
        if (el is FrameworkElement fe)
        {
            fe.Margin = new Thickness(0, 8, 0, 0);
        }
        return el;
    }
}
