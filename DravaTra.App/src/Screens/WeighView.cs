/*
 * A WPF sheet for weighing one requested item, with a live scale reading and a typed-in fallback.
 * The constructor builds every control, and once the view is loaded a 200 ms DispatcherTimer
 * drives Tick. Tick starts PollAsync when no read is in flight and one is due, then either
 * finishes on a due auto-confirm or redraws through Refresh. PollAsync fetches /scale/weight
 * through ReadAsync, and also /devices when a roster read is due, and feeds both into the
 * PosWeighSession that Refresh draws from. Finish, Cancel and OnClosed set _done and cancel
 * pending reads, so late results are dropped.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Scale;
using Garvora.Print.Bridge;

namespace DravaTra.App.Screens;

/// <summary>The touch weigh modal: the live reading and its stability dot, the manual-entry fallback that stays offered even while a
/// scale is connected, the quick chips and keypad, and an "Auto-confirm" toggle — on means a stable read confirms by itself, off leaves
/// the last decision to the cashier. The manual path never needs a bridge.</summary>
public sealed class WeighView : UserControl, IPosSheet {
    /// <summary>
    /// Keys controllers weakly, so Attach skips a controller that is already wired without keeping
    /// it alive; the value held is whatever AttachWeighScreen returned.
    /// </summary>
    private static readonly ConditionalWeakTable<PosOrderController, object> Attached = new();
    /// <summary>
    /// Preset weights in grams; 1000 is labelled "1 kg", while 250 and 500 are labelled "250 g" and
    /// "500 g".
    /// </summary>
    private static readonly int[] Presets = { 250, 500, 1000 };
    /// <summary>
    /// Keypad keys, filled row by row into a three-column grid; "dot" and "back" are shown as "."
    /// and "⌫" but passed to PosWeighInput.Press under these names.
    /// </summary>
    private static readonly string[] PadKeys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "dot", "0", "back" };

    private readonly PosOrderController _ctl;
    private readonly PosBridge _bridge;
    private readonly PosWeighRequest _req;
    private readonly string? _locationId;
    private readonly string? _currency;
    private readonly PosWeighTexts _tx;
    /// <summary>
    /// Holds the reading state (reads, stability, auto-confirm timing, manual-touched flag); the
    /// view only forwards reads to it and draws what it reports.
    /// </summary>
    private readonly PosWeighSession _session = new();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Cancelled by Stop so an in-flight bridge request ends; PollAsync then leaves through its
    /// OperationCanceledException branch.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    private readonly TextBlock _grams;
    private readonly Ellipse _dot;
    private readonly TextBlock _status;
    private readonly TextBlock _price;
    private readonly ContentControl _banner;
    private readonly Button _confirm;
    private readonly TextBox _manual;
    private readonly Button _manualConfirm;
    private readonly TextBlock _total;
    private readonly ToggleButtonHost _auto;

    /// <summary>
    /// Set once by Finish, Cancel or OnClosed; after that Tick, Refresh and late poll results do
    /// nothing.
    /// </summary>
    private bool _done;
    /// <summary>
    /// Keeps at most one PollAsync in flight, because Tick fires every 200 ms however long a read
    /// takes.
    /// </summary>
    private bool _polling;
    /// <summary>
    /// Tick counts in ms; both start at zero, so the first Tick reads the weight and the device
    /// roster straight away.
    /// </summary>
    private long _nextPoll;
    private long _nextRoster;
    /// <summary>The address that answered, stuck while it keeps answering.</summary>
    private string? _route;

    internal WeighView(PosOrderController ctl, PosBridge bridge, PosWeighRequest req, string? locationId, string? currency,
                       string locale) {
        _ctl = ctl;
        _bridge = bridge;
        _req = req;
        _locationId = locationId;
        _currency = currency;
        _tx = PosWeighTexts.For(locale);
        _session.Auto = PosWeighDevicePrefs.LoadAuto();

        _grams = Ux.Text("0.000 kg", "Pos.Text.Title", null, true, false);
        _grams.FontSize = 36;
        _grams.HorizontalAlignment = HorizontalAlignment.Center;
        _status = Ux.Caption("");
        _status.VerticalAlignment = VerticalAlignment.Center;
        _price = Ux.Caption("");
        _price.HorizontalAlignment = HorizontalAlignment.Center;
        _dot = new Ellipse { Width = 12, Height = 12, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        StackPanel head = Ux.Row(Ux.Group("pos-weigh-stability-dot", _dot), _status);
        head.HorizontalAlignment = HorizontalAlignment.Center;

        _confirm = Ux.Wide(Ux.Button(_tx.Confirm, Ux.Id("pos-weigh-confirm-btn"), ConfirmScale, ButtonKind.Critical, false), 0);
        _banner = new ContentControl { IsTabStop = false, Focusable = false };
        StackPanel readingPanel = Ux.Column(6,
            head,
            Ux.Group("pos-weigh-grams", _grams, _tx.Reading),
            _price,
            _banner,
            _confirm);
        Border reading = new Border { Child = readingPanel, Padding = new Thickness(16), CornerRadius = new CornerRadius(10),
                                      BorderThickness = new Thickness(1) };
        reading.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        reading.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");

        _manual = Ux.Input(Ux.Id("pos-weigh-manual-input"), _tx.Manual, "", false, true, 8, null);
        // SetManual also raises this, so chips and keypad count as manual input too.
        _manual.TextChanged += (_, _) => { _session.ManualTouched = true; Refresh(); };
        _manualConfirm = Ux.Button(_tx.Add, Ux.Id("pos-weigh-manual-confirm-btn"), ConfirmManual, ButtonKind.Primary, false);
        DockPanel manualRow = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(_manualConfirm, Dock.Right);
        _manualConfirm.Margin = new Thickness(8, 0, 0, 0);
        manualRow.Children.Add(_manualConfirm);
        manualRow.Children.Add(_manual);

        UniformGrid presets = new UniformGrid { Columns = Presets.Length };
        // For example, the 250 chip puts PosWeighInput.TextOf(0.25) into the manual box, which
        // triggers TextChanged and a redraw.
        foreach (int g in Presets) { int gram = g; presets.Children.Add(Pad(Ux.Button(g % 1000 == 0 ? $"{g / 1000} kg" : $"{g} g",
                Ux.Id($"pos-weigh-preset-{g}"), () => SetManual(PosWeighInput.TextOf(gram / 1000.0)), ButtonKind.Normal, true))); }
        UniformGrid pad = new UniformGrid { Columns = 3 };
        foreach (string key in PadKeys) { string k = key; pad.Children.Add(Pad(Ux.Button(k == "dot" ? "." : k == "back" ? "⌫" : k,
                Ux.Id($"pos-weigh-pad-key-{k}"), () => Press(k), ButtonKind.Normal, true))); }

        _total = Ux.Text("", "Pos.Text.LineTotal", null, true, true);
        // Changing the toggle updates the session, persists the device preference and redraws, so
        // the pending banner reacts at once.
        _auto = new ToggleButtonHost(_tx.Auto, _session.Auto, on => { _session.Auto = on; PosWeighDevicePrefs.SaveAuto(on); Refresh(); });
        TextBlock hint = Ux.Caption(_tx.AutoHint);
        hint.TextWrapping = TextWrapping.Wrap;

        StackPanel body = Ux.Column(10,
            Ux.Caption(req.Name),
            reading,
            Ux.Labeled(_tx.Manual, manualRow),
            Ux.Group("pos-weigh-total", _total),
            presets,
            pad,
            Ux.Column(2, _auto.Chip, hint));

        Button cancel = Ux.Button(_tx.Cancel, Ux.Id("pos-weigh-cancel-btn"), Cancel, ButtonKind.Quiet, true);
        Content = PosSheet.Frame("⚖\uFE0F " + _tx.Title, body, Cancel, "pos-weigh-modal", PosSheet.Actions(cancel), null, null, true, true);

        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        _timer.Tick += (_, _) => Tick();
        // The timer starts only once the view is loaded, so a sheet that is never shown never
        // polls; Tick runs at once instead of waiting for the first interval.
        Loaded += (_, _) => { _timer.Start(); Tick(); };
        Refresh();
    }

    private static long Now => Environment.TickCount64;

    private static Button Pad(Button b) {
        b.Margin = new Thickness(0, 0, 6, 6);
        b.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        return b;
    }

    /// <summary>Wires the modal for one taking (idempotent): <see cref="PosOrderController.WeighRequested"/> opens it centered on
    /// the shell, replacing one that is still open.</summary>
    public static void Attach(PosShell shell, PosTaking taking) {
        PosOrderController ctl = taking.Controller;
        // Returns early for a controller that is already wired, so repeated calls never add a
        // second handler.
        if (Attached.TryGetValue(ctl, out _)) return;
        PosSession s = taking.Session;
        Attached.Add(ctl, ctl.AttachWeighScreen());
        // Captured by the handler below and shared across every request for this controller, so a
        // new request closes the previous sheet first.
        WeighView? open = null;
        // Posted to the shell's dispatcher, so the sheet is built on the UI thread whichever
        // thread raises the event.
        ctl.WeighRequested += req => shell.Dispatcher.BeginInvoke(new Action(() => {
            if (open is { } current && shell.IsOpen(current)) shell.Close(current);
            // The taking's location wins over the session's; when both are null, ReadAsync answers
            // "no location" and only manual entry can confirm.
            string? location = ctl.Taking.Value.Location?.Id ?? s.CurrentLocation?.Id;
            open = new WeighView(ctl, s.Bridge, req, location, s.CurrencyOf(location), s.Locale);
            shell.Open(open, "pos-weigh", SheetPlacement.Center, 480);
        }));
    }

    /// <summary>One 200 ms frame: reads the scale when due, then confirms a due auto-confirm or redraws.</summary>
    private void Tick() {
        if (_done) return;
        long now = Now;
        // The task is discarded; PollAsync catches its own errors. Whether the roster is due is
        // decided here, when the poll starts.
        if (!_polling && now >= _nextPoll) _ = PollAsync(now >= _nextRoster);
        // The session decides when an auto-confirm is due; its weight goes to Finish, otherwise
        // the screen just redraws.
        if (_session.AutoDue(Now) is { } grams) Finish(grams); else Refresh();
    }

    private async Task PollAsync(bool roster) {
        _polling = true;
        try {
            (int? Status, string? Body) read = await ReadAsync("/scale/weight");
            // The sheet finished or closed while the request was awaited, so this read is dropped.
            if (_done) return;
            // A null status means no route answered, and the reason text becomes a NoBridge read.
            _session.OnRead(read.Status is { } s ? ScaleRead.FromHttp(s, read.Body) : new ScaleRead.NoBridge(read.Body ?? "no bridge"), Now);
            // The roster is only read after the weight read reached a bridge; otherwise
            // _nextRoster stays put, so the next successful read retries it.
            if (roster && read.Status is not null) {
                (int? Status, string? Body) dev = await ReadAsync("/devices");
                _session.OnRoster(dev.Status is { } d ? ScaleRoster.ScaleState(d, dev.Body) : null);
                _nextRoster = Now + 3000;
            }
        } catch (OperationCanceledException) {
            // Cancellation from Stop: finally still clears _polling, but the trailing Tick is
            // skipped.
            return;
        } catch (Exception ex) {
            _session.OnRead(new ScaleRead.NoBridge(ex.Message), Now);
        } finally {
            _polling = false;
            // The delay is counted from when this read ended, and the session chooses it from what
            // it has seen.
            _nextPoll = Now + _session.NextPollMs();
        }
        // Applies the new read right away instead of waiting up to 200 ms for the timer.
        Tick();
    }

    /// <summary>One <c>GET</c> over the remembered route, else local then LAN. <c>(null, reason)</c> = no bridge reachable.</summary>
    private async Task<(int? Status, string? Body)> ReadAsync(string path) {
        if (_locationId is null) return (null, "no location");
        TimeSpan timeout = TimeSpan.FromSeconds(2);
        // With a remembered route only that one is tried. If "local" answered before but now
        // fails, this call returns no bridge and clears the route, so the next call tries local
        // and then LAN again.
        foreach (string route in _route is { } preferred ? new[] { preferred } : new[] { "local", "lan" }) {
            BridgeHttpReply r = route == "lan"
                ? await _bridge.LanOpAsync(_locationId, "GET", path, null, timeout, _cts.Token)
                : await _bridge.LocalOpAsync(_locationId, "GET", path, null, timeout, _cts.Token);
            // Any answered reply sticks the route, including an error status, which
            // ScaleRead.FromHttp then interprets.
            if (r is BridgeHttpReply.Answered a) { _route = route; return (a.Status, a.Body); }
        }
        _route = null;
        return (null, "no bridge");
    }

    private void Refresh() {
        if (_done) return;
        long now = Now;
        ScaleLink link = _session.Link(now);
        int grams = _session.Grams(now);
        bool stable = _session.Stable(now);
        _grams.Text = PosWeighInput.Display(grams);
        // A stable reading shows the success colour, an unsteady non-zero one the warning colour,
        // and zero grams the plain border colour.
        _dot.SetResourceReference(Shape.FillProperty, stable ? "Pos.SuccessText" : grams > 0 ? "Pos.WarningText" : "Pos.Border");
        _status.Text = stable ? _tx.Reading : _tx.Unstable;
        // The price line is shown only when the item has a positive price per kg.
        _price.Text = _req.PricePerKg > 0
            ? Ux.Price(PosWeighInput.Total(grams / 1000.0, _req.PricePerKg), _currency) + " (" + Ux.Price(_req.PricePerKg, _currency) + "/kg)"
            : "";
        _confirm.IsEnabled = _session.CanConfirm(now);

        // The no-scale warning takes precedence over the auto-confirm-pending notice, and with
        // neither the banner is empty.
        _banner.Content = link == ScaleLink.NoScale
            ? Ux.Group("pos-weigh-no-scale", MoneyUx.ToneBox(MoneyUx.ToneLine(_tx.NoScale, BannerTone.Warning, "Pos.Text.Body", false), BannerTone.Warning))
            : _session.AutoArmed(now)
                ? Ux.Group("pos-weigh-auto-pending", MoneyUx.ToneBox(MoneyUx.ToneLine(_tx.AutoPending, BannerTone.Success, "Pos.Text.Body", true), BannerTone.Success))
                : null;

        // A parsable typed weight enables Add and overrides the scale for the total line. With
        // "0.5" typed, t is 0.5 and Display(500) × price/kg = Total(0.5, price) is shown; with
        // nothing typed and zero grams, only the price per kg is shown.
        double? kg = PosWeighInput.ParseKg(_manual.Text);
        _manualConfirm.IsEnabled = kg is not null;
        double? total = kg ?? (grams > 0 ? grams / 1000.0 : null);
        _total.Text = total is { } t
            ? $"{PosWeighInput.Display((int)Math.Round(t * 1000))} × {Ux.Price(_req.PricePerKg, _currency)} = {Ux.Price(PosWeighInput.Total(t, _req.PricePerKg), _currency)}"
            : Ux.Price(_req.PricePerKg, _currency) + " / kg";
    }

    private void SetManual(string text) {
        _manual.Text = text;
        // Moves the caret to the end so keyboard typing continues after the inserted text.
        _manual.CaretIndex = text.Length;
    }

    private void Press(string key) {
        string current = _manual.Text ?? "";
        SetManual(PosWeighInput.Press(current, key));
    }

    private void ConfirmScale() {
        // The session returns null when no reading is approved, and then nothing happens.
        if (_session.ConfirmKg(Now) is { } kg) Finish(kg);
    }

    private void ConfirmManual() {
        if (PosWeighInput.ParseKg(_manual.Text) is { } kg) Finish(kg);
    }

    /// <summary>Confirms and closes (idempotent): stops polling, hands the approved weight to
    /// <see cref="PosOrderController.ConfirmWeigh"/> and closes the sheet if it is shown.</summary>
    private void Finish(double kg) {
        if (_done) return;
        _done = true;
        Stop();
        _ctl.ConfirmWeigh(_req, kg);
        // The controller is told about the weight before the sheet closes; the close is skipped
        // when the view is neither parented nor loaded.
        if (Parent is not null || IsLoaded) CloseSelf();
    }

    private void Cancel() {
        if (_done) return;
        _done = true;
        Stop();
        CloseSelf();
    }

    private void CloseSelf() {
        // Walks up through visual parents, falling back to logical parents, until it reaches the
        // nearest PosShell.
        for (DependencyObject? o = this; o is not null; o = VisualTreeHelper.GetParent(o) ?? LogicalTreeHelper.GetParent(o))
            if (o is PosShell shell) { shell.Close(this); break; }
    }

    private void Stop() {
        _timer.Stop();
        _cts.Cancel();
    }

    /// <summary>Enter confirms the typed weight when there is one, else the approved scale reading.</summary>
    public bool OnEnter() {
        // A typed weight takes precedence over a ready scale reading; when neither exists, false
        // leaves Enter unhandled.
        if (PosWeighInput.ParseKg(_manual.Text) is not null) ConfirmManual();
        else if (_session.CanConfirm(Now)) ConfirmScale();
        else return false;
        return true;
    }

    /// <summary>The shell called us from e.g. Escape — make sure nothing keeps ticking.</summary>
    public void OnClosed() {
        // Only stops timing and reading, because the shell is already closing the sheet.
        _done = true;
        Stop();
    }

    /// <summary>One chip, toggled by its click (a <see cref="ToggleButton"/> flips its own state BEFORE the click runs).</summary>
    private sealed class ToggleButtonHost {
        public ToggleButtonHost(string label, bool on, Action<bool> changed) {
            // Chip is read inside the click, after it has been assigned, and IsChecked already
            // holds the new state.
            Chip = Ux.Chip(label, on, Ux.Id("pos-weigh-auto-toggle"), () => changed(Chip.IsChecked == true));
        }

        public ToggleButton Chip { get; }
    }
}
