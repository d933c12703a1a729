/*
 * Builds the bridge settings screen from the observable values on PosBridge. The local section
 * shows the auto-detected bridge with its device roster. The LAN section sits in an expander and
 * offers pairing by host, port and PIN, fingerprint confirmation, repair after a certificate
 * change, testing and unpairing. Bridge change events are queued onto the dispatcher, and each one
 * rebuilds the affected panel from scratch. Handlers are attached on Loaded and detached on
 * Unloaded. The three text boxes and the port-error caption are created once and moved into each
 * new layout, so typed text survives a rebuild.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Automation;
using System.Windows.Input;
using Garvora.Device.Bridge;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Bridge;
using DravaTra.Card;
using Garvora.UI.Controls;
using Garvora.UI.Localization;

namespace DravaTra.App.Screens
{
    /// <summary>
    /// Settings ▸ bridge. Two sections on one screen: the local bridge (auto-detected) and the LAN bridge as a
    /// collapsible «manual override». Renders off <see cref="PosBridge"/>; pairing, the fingerprint choice and the
    /// certificate-change repair all run in it.
    /// </summary>
    public sealed class BridgeSettingsView : UserControl
    {
        /// <summary>
        /// Bridge model whose values drive both sections. Its methods run probing, roster reads,
        /// pairing, confirmation, testing and unpairing.
        /// </summary>
        readonly PosBridge _bridge;
        /// <summary>
        /// Holds _lan. Its header and expansion are recomputed on every LAN render, but the user
        /// can still toggle it.
        /// </summary>
        readonly Expander _lanBox;
        readonly BridgeTexts _t = BridgeTexts.For(GarvoraLanguage.Current);
        readonly StackPanel _local = new StackPanel();
        readonly StackPanel _lan = new StackPanel();
        /// <summary>
        /// Last fetched roster. It is null before the first fetch and after the local bridge
        /// disappears, and RosterView then shows a placeholder.
        /// </summary>
        BridgeRoster _roster;
        /// <summary>
        /// True while LoadRosterAsync is running. It stops RenderLocal from starting a second fetch
        /// and keeps Refresh disabled.
        /// </summary>
        bool _rosterLoading;
        /// <summary>The bridge port the loaded/in-flight roster is for; re-ask if it changes.</summary>
        int? _rosterPort;
        /// <summary>
        /// Last expansion value pushed to the expander. Null at first, so the first render always
        /// applies one. After that the expander is only set when the computed value changes, so a
        /// manual toggle survives re-renders.
        /// </summary>
        bool? _lanAuto;
        /// <summary>
        /// Created once and re-parented on each render by Enable, so the text a user typed is kept
        /// across rebuilds.
        /// </summary>
        readonly TextBox _host;
        readonly TextBox _port;
        readonly TextBox _pin;
        /// <summary>
        /// Button and enabling rule from the latest LAN render. Both are null when that layout has
        /// no pair or repair button.
        /// </summary>
        Button _go;
        Func<bool> _canGo;
        /// <summary>
        /// Visible whenever Port does not parse. It is only placed in the tree by the unpaired
        /// layout.
        /// </summary>
        readonly TextBlock _portError;
        /// <summary>
        /// Keeps subscription one-to-one even if Loaded or Unloaded fire more than once, so no
        /// handler is attached twice.
        /// </summary>
        bool _subscribed;

        public BridgeSettingsView(PosBridge bridge)
        {
            _bridge = bridge;
            _host = Ux.Input(Ux.Id("pos-bridge-host"), PosAppStrings.AppBridgeHostLabel, "", false, false, 0, null);
            _port = Ux.Input(Ux.Id("pos-bridge-port"), PosAppStrings.AppBridgePortLabel, "9101", true, false, 5, null);
            _pin = Ux.Input(Ux.Id("pos-bridge-pin"), PosAppStrings.AppBridgePinLabel, "", true, false, 6, null);
            _portError = Ux.Caption(_t.PortInvalid);
            _portError.TextWrapping = TextWrapping.Wrap;
            ScreenTone.Fg(_portError, "Pos.DangerText");
            _portError.Visibility = Visibility.Collapsed;
            AutomationProperties.SetAutomationId(_portError, Ux.Id("pos-bridge-port-error"));
            // Each keystroke in any field re-evaluates the button predicate and the port error.
            _host.TextChanged += (_, _) => UpdateGo();
            _port.TextChanged += (_, _) => UpdateGo();
            _pin.TextChanged += (_, _) => UpdateGo();
            _lanBox = new Expander { Content = _lan, Margin = new Thickness(0, 8, 0, 0) };
            AutomationProperties.SetAutomationId(_lanBox, Ux.Id("pos-bridge-lan"));

            Content = Ux.Column(8, Ux.Section(PosAppStrings.WinBridgeLocalTitle), _local, _lanBox);

            // Renders both sections from the current values, then starts a probe without awaiting
            // it. The probe's outcome arrives later through the LocalPort and LocalChecked events.
            Loaded += (_, _) =>
            {
                if (_subscribed) return;
                _subscribed = true;
                bridge.LocalPort.Changed += OnLocal;
                bridge.LocalChecked.Changed += OnLocal;
                bridge.Pair.Changed += OnLan;
                bridge.Flow.State.Changed += OnLan;
                bridge.TestResult.Changed += OnLan;
                bridge.Testing.Changed += OnLan;
                RenderLocal();
                RenderLan();
                bridge.ProbeLocalAsync();
            };
            // Detaches exactly the handlers Loaded attached, so a view that has left the tree
            // stops re-rendering on bridge changes.
            Unloaded += (_, _) =>
            {
                if (!_subscribed) return;
                _subscribed = false;
                bridge.LocalPort.Changed -= OnLocal;
                bridge.LocalChecked.Changed -= OnLocal;
                bridge.Pair.Changed -= OnLan;
                bridge.Flow.State.Changed -= OnLan;
                bridge.TestResult.Changed -= OnLan;
                bridge.Testing.Changed -= OnLan;
            };
        }

        /// <summary>
        /// Accepts only 1 to 65535. For example "9101" gives 9101, while "0", "65536", "" or "abc"
        /// give null.
        /// </summary>
        int? Port => int.TryParse(_port.Text, out var p) && p > 0 && p < 65536 ? p : (int?)null;

        /// <summary>
        /// Async void because it is wired as a click action. Unpair runs only when the destructive
        /// dialog returns true; cancelling leaves the pairing as it was.
        /// </summary>
        async void UnpairAsked()
        {
            var pair = _bridge.Pair.Value;
            if (pair == null) return;
            var confirm = new GarvoraDialog
            {
                Title = _t.UnpairTitle,
                Content = GarvoraDialogs.Message(PosAppStrings.AppBridgePairedAt($"{pair.Host}:{pair.Port}") + "\n" + _t.UnpairBody),
                PrimaryText = PosAppStrings.AppBridgeUnpair,
                SecondaryText = PosAppStrings.PosCancel,
                IsDestructive = true,
                PrimaryTestId = Ux.Id("pos-bridge-unpair-confirm"),
                SecondaryTestId = Ux.Id("pos-bridge-unpair-cancel"),
            }.TestId(Ux.Id("pos-bridge-unpair-ask"));
            if (await GarvoraDialogs.ShowAsync(this, confirm)) _bridge.Unpair();
        }

        /// <summary>
        /// The two buttons parted to the screen's two edges. Unpair is the dangerous one and the action
        /// the constructive, so they sit on opposite edges rather than both leading.
        /// </summary>
        static UIElement Apart(Button danger, Button action)
        {
            danger.HorizontalAlignment = HorizontalAlignment.Left;
            action.HorizontalAlignment = HorizontalAlignment.Right;
            // Only the action gets a left margin, so the two never touch when the row is narrow.
            action.Margin = new Thickness(12, 0, 0, 0);
            return Ux.Split(danger, action);
        }

        /// <summary>
        /// Dispatcher.BeginInvoke queues the render on the UI thread, whichever thread raised the
        /// change. A local change also redraws the LAN section, because its header, note and
        /// expansion depend on the local port.
        /// </summary>
        void OnLocal<T>(T _) => Dispatcher.BeginInvoke(new Action(() => { RenderLocal(); RenderLan(); }));
        /// <summary>
        /// LAN-only changes leave the local section and its roster alone.
        /// </summary>
        void OnLan<T>(T _) => Dispatcher.BeginInvoke(new Action(RenderLan));

        void RenderLocal()
        {
            _local.Children.Clear();
            var port = _bridge.LocalPort.Value;
            if (port is int p)
            {
                // The picture leads: the success row is the screen's one proof of life, everything below it is detail.
                _local.Children.Add(Ux.Banner(PosAppStrings.WinBridgeLocalConnected, BannerTone.Success, Ux.Id("pos-bridge-local-connected")));
                // Fetches the roster only when the port differs from the one last loaded and no
                // fetch is running. For example, a port change from 9101 to 9102 re-asks. The task
                // is not awaited; it re-renders this section itself when it finishes.
                if (_rosterPort != p && !_rosterLoading) LoadRosterAsync();
                // While a fetch runs the button shows an ellipsis and is disabled.
                var refresh = Ux.Button(_rosterLoading ? "…" : PosAppStrings.WinBridgeRefresh, Ux.Id("pos-bridge-local-refresh"), () => RefreshAsync(), ButtonKind.Normal, !_rosterLoading);
                refresh.HorizontalAlignment = HorizontalAlignment.Left;
                refresh.Margin = new Thickness(0, 8, 0, 4);
                _local.Children.Add(refresh);
                _local.Children.Add(Ux.Group(Ux.Id("pos-bridge-local-devices"), RosterView(), PosAppStrings.WinBridgeLocalTitle));
            }
            else
            {
                // Forgetting the roster and its port means a bridge that reappears, even on the
                // same port, triggers a fresh fetch.
                _roster = null;
                _rosterPort = null;
                // Until the first probe has finished, only a placeholder is shown, with no warning
                // or install button.
                if (!_bridge.LocalChecked.Value) { _local.Children.Add(Ux.Muted("…")); return; }
                _local.Children.Add(Ux.Banner(PosAppStrings.WinBridgeLocalMissing, BannerTone.Warning));
                // With no install model the button opens the Store directly. Otherwise its label
                // depends on the channel, and a click asks the model to evaluate as a user
                // request.
                var model = BridgeInstallModel.For(_bridge);
                var install = model is null
                    ? Ux.Button(PosAppStrings.WinBridgeInstall, "pos-bridge-local-install", OpenStore, ButtonKind.Primary, true)
                    : Ux.Button(model.Channel == BridgeInstallChannel.WindowsStore ? PosAppStrings.WinBridgeInstall : PosAppStrings.WinBridgeInstallAction,
                        "pos-bridge-local-install", () => model.EvaluateAsync(BridgeNeedTrigger.UserAsked), ButtonKind.Primary, true);
                // Its result comes back through the LocalPort and LocalChecked change events, not
                // through this lambda.
                var check = Ux.Button(PosAppStrings.WinBridgeLocalCheck, null, () => _bridge.ProbeLocalAsync(), ButtonKind.Normal, true);
                check.Margin = new Thickness(8, 0, 0, 0);
                var row = Ux.Row(install, check);
                row.Margin = new Thickness(0, 8, 0, 0);
                _local.Children.Add(row);
            }
        }

        /// <summary>The roster as a <b>list</b> (role-icon · name · model), never a table.</summary>
        UIElement RosterView()
        {
            var panel = new StackPanel();
            // Null shows a loading placeholder, Unavailable shows the failure text, and Ok with a
            // null or empty list shows the empty text. Otherwise there is one row per device; any
            // other roster kind leaves the panel empty.
            if (_roster == null) panel.Children.Add(Ux.Muted("…"));
            else if (_roster is BridgeRoster.Unavailable) panel.Children.Add(Ux.Muted(PosAppStrings.WinBridgeDevicesFailed));
            else if (_roster is BridgeRoster.Ok menu)
            {
                if (menu.Devices == null || menu.Devices.Count == 0) panel.Children.Add(Ux.Muted(PosAppStrings.WinBridgeDevicesEmpty));
                else foreach (var device in menu.Devices) panel.Children.Add(DeviceRow(device));
            }
            return panel;
        }

        /// <summary>One roster row: glyph · name · access method, plus the health mark. Tone travels beside the name.</summary>
        static UIElement DeviceRow(BridgeRosterDevice d)
        {
            // Three columns: a fixed 36-pixel glyph, the name and caption taking the remaining
            // width, and an auto-sized health pill.
            var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var glyph = Ux.Text(BridgeRosterTexts.Glyph(d.Role), "Garvora.Text.Title", null, false, false);
            glyph.VerticalAlignment = VerticalAlignment.Center;
            row.Children.Add(glyph);
            // The message is appended only for a device that is not Ok and has one, giving
            // "subtitle · message". A healthy device shows the subtitle alone.
            var text = Ux.Column(0, Ux.Text(d.Name, "Garvora.Text.Body", null, true, true),
                Ux.Caption(d.Message is not null && d.Health != BridgeDeviceHealth.Ok ? BridgeRosterTexts.Subtitle(d) + " · " + d.Message : BridgeRosterTexts.Subtitle(d)));
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            var health = BridgeRosterTexts.Health(d.Health);
            // A null health text means no pill, and the auto column then takes no width.
            if (health is not null)
            {
                // Health values not listed here fall back to the Info tone.
                var pill = Ux.Pill(health, d.Health switch
                {
                    BridgeDeviceHealth.Ok => BannerTone.Success,
                    BridgeDeviceHealth.Limited => BannerTone.Warning,
                    BridgeDeviceHealth.Failed => BannerTone.Error,
                    _ => BannerTone.Info,
                });
                pill.Margin = new Thickness(8, 0, 0, 0);
                Grid.SetColumn(pill, 2);
                row.Children.Add(pill);
            }
            // The row reads as one item for assistive tech, role included (never colour alone).
            AutomationProperties.SetName(row, d.Name + ", " + BridgeRosterTexts.Role(d.Role));
            return row;
        }

        /// <summary>The roster off the wire from the local bridge.</summary>
        async Task LoadRosterAsync()
        {
            // The flag and port are set before the await, so any RenderLocal during the fetch sees
            // a fetch for this port and does not start another.
            _rosterLoading = true;
            _rosterPort = _bridge.LocalPort.Value;
            // Queued rather than called directly, because this method can be entered from inside
            // RenderLocal. A direct call would re-enter it, and the outer call would then add its
            // rows on top of the inner ones.
            Dispatcher.BeginInvoke(new Action(RenderLocal));
            // Cancellation and any other failure are turned into an Unavailable roster. The finally clears the
            // loading flag on every exit, so Refresh is enabled again even after a failure.
            try { _roster = await _bridge.LocalRosterAsync(); }
            catch (Exception ex) { _roster = new BridgeRoster.Unavailable(ex is OperationCanceledException ? "cancelled" : ex.Message); }
            finally { _rosterLoading = false; }
            // Shows the loaded or Unavailable roster and re-enables Refresh, since the finally has
            // already cleared the flag.
            RenderLocal();
        }

        /// <summary>The «check again» button: re-detect the bridge, then re-read the roster.</summary>
        async Task RefreshAsync()
        {
            // Clearing both makes the next render treat the roster as never loaded for any port.
            _rosterPort = null;
            _roster = null;
            await _bridge.ProbeLocalAsync();
            // Either this line or a render queued by the probe's change events starts the fetch,
            // whichever runs first; the _rosterLoading check keeps it to one. With no port, the
            // re-render shows the missing-bridge state.
            if (_bridge.LocalPort.Value is not null && !_rosterLoading) await LoadRosterAsync(); else RenderLocal();
        }

        /// <summary>Opens the Microsoft Store at the standalone bridge app.</summary>
        static void OpenStore()
        {
            try
            {
                // UseShellExecute hands the URI to the registered protocol handler. Any returned
                // Process is disposed at once, and the view does not wait on it.
                using (Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?productid=YOUR_STORE_PRODUCT_ID") { UseShellExecute = true })) { }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                // No Store handler: stay put, the status line keeps saying what is missing.
            }
        }

        void UpdateGo()
        {
            // Leaves button state alone when the current layout has none. The port error is
            // updated regardless of layout.
            if (_go != null && _canGo != null) _go.IsEnabled = _canGo();
            _portError.Visibility = Port is null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Re-rendering detaches and disables the fields, which drops keyboard focus.
        /// Remember the focused field and restore it once the fields are up again.
        /// </summary>
        void RenderLan()
        {
            // Captured before the rebuild, because Enable detaches the fields and detaching drops
            // keyboard focus.
            var focused = Keyboard.FocusedElement as TextBox;
            RenderLanCore();
            UpdateGo();
            // Restores focus only to one of the three fields, and only if the new layout
            // reattached it. Input priority runs it after pending layout and render work.
            if (focused != null && (focused == _host || focused == _port || focused == _pin) && focused.Parent != null)
                Dispatcher.BeginInvoke(new Func<bool>(focused.Focus), System.Windows.Threading.DispatcherPriority.Input);
        }

        void RenderLanCore()
        {
            // Clearing these keeps UpdateGo from enabling a button that belonged to the previous
            // layout.
            _lan.Children.Clear();
            _go = null;
            _canGo = null;
            var state = _bridge.Flow.State.Value;
            var pair = _bridge.Pair.Value;
            var err = PosBridge.ErrorText(state.Error);
            // The last argument is true whenever the LAN flow has something to show: a pending
            // confirmation, a certificate change, busy work or an error.
            var screen = BridgeScreenState.Of(
                _bridge.LocalPort.Value,
                _bridge.LocalChecked.Value,
                pair is not null,
                state.Confirm is not null || state.CertChanged is not null || state.Busy || err is not null);
            // The header reads as a connect prompt only when nothing is paired and the local
            // bridge is not connected.
            _lanBox.Header = Ux.Section(pair is null && screen.Local != BridgeScreenLocal.Connected
                ? PosAppStrings.WinBridgeLanConnect : PosAppStrings.WinBridgeLanTitle);
            if (screen.LanExpanded != _lanAuto) { _lanAuto = screen.LanExpanded; _lanBox.IsExpanded = screen.LanExpanded; }

            var confirm = state.Confirm;
            // The three layouts are exclusive. A pending fingerprint confirmation wins, then the
            // unpaired form, then the paired details.
            if (confirm != null)
            {
                _lan.Children.Add(Ux.Text(PosAppStrings.AppBridgeFpTitle, "Garvora.Text.Body", null, true, true));
                _lan.Children.Add(Ux.Text(PosAppStrings.AppBridgeFpBody(confirm.ShortFingerprint), "Garvora.Text.Body", null, false, true));
                var fp = Ux.Text(confirm.ShortFingerprint, "Garvora.Text.Headline", null, false, true);
                fp.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
                System.Windows.Documents.Typography.SetNumeralAlignment(fp, FontNumeralAlignment.Tabular);
                _lan.Children.Add(fp);
                if (err != null) _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
                // Both answers are disabled while busy. Mismatch passes false to ConfirmAsync and
                // match passes true.
                var mismatch = Ux.Button(PosAppStrings.AppBridgeFpMismatch, Ux.Id("pos-bridge-fp-mismatch"), () => _bridge.ConfirmAsync(false), ButtonKind.Normal, !state.Busy);
                var match = Ux.Button(PosAppStrings.AppBridgeFpMatch, Ux.Id("pos-bridge-fp-match"), () => _bridge.ConfirmAsync(true), ButtonKind.Primary, !state.Busy);
                _lan.Children.Add(Gap(PosSheet.Actions(mismatch, match)));
            }
            else if (pair is null)
            {
                if (screen.LanNote == BridgeScreenLanNote.Given)
                {
                    var none = Ux.Muted(PosAppStrings.WinBridgeLanNone);
                    none.Margin = new Thickness(0, 0, 0, 6);
                    _lan.Children.Add(none);
                }
                _lan.Children.Add(Ux.Caption(PosAppStrings.AppBridgePairHint));
                // Enable first detaches the shared box from its old panel. WPF throws if an
                // element with a parent is added to another.
                _lan.Children.Add(Ux.Labeled(PosAppStrings.AppBridgeHostLabel, Enable(_host, !state.Busy)));
                var numericRow = new Grid();
                numericRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                numericRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var portPanel = Ux.Labeled(PosAppStrings.AppBridgePortLabel, Enable(_port, !state.Busy));
                var pinPanel = Ux.Labeled(PosAppStrings.AppBridgePinLabel, Enable(_pin, !state.Busy));
                pinPanel.Margin = new Thickness(12, 4, 0, 4);
                Grid.SetColumn(pinPanel, 1);
                numericRow.Children.Add(portPanel);
                numericRow.Children.Add(pinPanel);
                _lan.Children.Add(numericRow);
                // The same re-parenting for the port-error caption, which is kept from the
                // previous render.
                if (_portError.Parent is Panel old) old.Children.Remove(_portError);
                _lan.Children.Add(_portError);
                if (err != null) _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
                // Created enabled; UpdateGo, run right after this render, applies _canGo. The
                // click re-checks Port, trims the host and passes the PIN as typed.
                var go = Ux.Button(state.Busy ? "…" : PosAppStrings.AppBridgePairAction, Ux.Id("pos-bridge-pair"),
                    () => { if (Port is { } p) _bridge.StartPairAsync(_host.Text.Trim(), p, _pin.Text); },
                    ButtonKind.Primary, true);
                go.HorizontalAlignment = HorizontalAlignment.Stretch;
                _go = go;
                // The PIN must be 4 to 6 characters long, so "123" or "1234567" disable the button
                // and "1234" enables it. The host must be non-blank, the port valid and the flow
                // not busy.
                _canGo = () => !_bridge.Flow.State.Value.Busy
                    && !string.IsNullOrWhiteSpace(_host.Text) && Port is not null
                    && _pin.Text.Length is >= 4 and <= 6;
                _lan.Children.Add(Gap(go));
            }
            else
            {
                _lan.Children.Add(Ux.Text(PosAppStrings.AppBridgePairedAt($"{pair.Host}:{pair.Port}"), "Garvora.Text.Body", null, false, true));
                if (screen.LanNote == BridgeScreenLanNote.Back) _lan.Children.Add(Ux.Caption(PosAppStrings.WinBridgeLanBackup($"{pair.Host}:{pair.Port}")));
                var changed = state.CertChanged;
                // After a certificate change, repair re-pairs with the stored host and port. So
                // only the PIN is editable and required.
                if (changed != null)
                {
                    _lan.Children.Add(Ux.Banner(PosAppStrings.AppBridgeCertChanged, BannerTone.Error, Ux.Id("pos-bridge-cert-changed")));
                    _lan.Children.Add(Ux.Caption(PosAppStrings.AppBridgeCertChangedBody(LanTls.ShortFingerprint(changed.Presented))));
                    _lan.Children.Add(Ux.Labeled(PosAppStrings.AppBridgePinLabel, Enable(_pin, !state.Busy)));
                    if (err != null) _lan.Children.Add(Ux.Banner(err, BannerTone.Error));
                    var repair = Ux.Button(state.Busy ? "…" : PosAppStrings.AppBridgeRepairAction, Ux.Id("pos-bridge-repair"),
                        () => _bridge.StartPairAsync(pair.Host, pair.Port, _pin.Text), ButtonKind.Primary, true);
                    _go = repair;
                    _canGo = () => !_bridge.Flow.State.Value.Busy && _pin.Text.Length is >= 4 and <= 6;
                    var unpair = Ux.Button(PosAppStrings.AppBridgeUnpair, Ux.Id("pos-bridge-unpair"), UnpairAsked, ButtonKind.Danger, true);
                    _lan.Children.Add(Gap(Apart(unpair, repair)));
                }
                else
                {
                    // Without a stored fingerprint the link is labelled insecure and tinted with
                    // the danger colour.
                    var mark = Ux.Caption(pair.Fingerprint != null ? PosAppStrings.AppBridgeSecure(LanTls.ShortFingerprint(pair.Fingerprint)) : PosAppStrings.AppBridgeInsecure);
                    if (pair.Fingerprint == null) ScreenTone.Fg(mark, "Pos.DangerText");
                    _lan.Children.Add(mark);
                    // A running test hides the last result. Once it ends, that result is shown
                    // until the next test.
                    if (_bridge.Testing.Value) _lan.Children.Add(Ux.Muted(PosAppStrings.AppBridgeTesting));
                    else if (_bridge.TestResult.Value is { } r) _lan.Children.Add(Ux.Muted(PosBridge.TestText(r)));
                    var test = Ux.Button(PosAppStrings.AppBridgeTest, Ux.Id("pos-bridge-test"), () => _bridge.TestAsync(), ButtonKind.Normal, !_bridge.Testing.Value);
                    var unpair = Ux.Button(PosAppStrings.AppBridgeUnpair, Ux.Id("pos-bridge-unpair"), UnpairAsked, ButtonKind.Danger, true);
                    _lan.Children.Add(Gap(Apart(unpair, test)));
                }
            }
        }

        /// <summary>
        /// Only a Panel parent is detached; an element under any other parent stays where it is.
        /// </summary>
        static T Enable<T>(T el, bool on) where T : UIElement
        {
            el.IsEnabled = on;
            if (el is FrameworkElement fe && fe.Parent is Panel p) p.Children.Remove(fe);
            return el;
        }

        static UIElement Gap(UIElement el)
        {
            // Replaces the whole margin with a top gap of 8, discarding any margin set earlier on
            // the same element.
            if (el is FrameworkElement fe) fe.Margin = new Thickness(0, 8, 0, 0);
            return el;
        }
    }
}
