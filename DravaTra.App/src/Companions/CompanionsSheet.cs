/*
 * Shows a modal sheet for managing the phones tied to this terminal: a pairing QR code, scans
 * waiting for confirmation or decline, the device list with revoke, a money section and an
 * operation-outcome check. ShowAsync subscribes to the hub's Changed event, renders the current
 * view, turns watching on, attaches the money section and starts a one-second timer before opening
 * the dialog, then undoes those steps in a finally block once the dialog closes. Each view passes
 * through OnView, which swaps the hosted content built by Build and refreshes the handoff button,
 * money mode and outcome lines. The countdown caption is created once and moved into every rebuilt
 * tree, so the timer always writes to the visible one.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Garvora.UI.Controls;

namespace DravaTra.App.Companions;

/// <summary>
/// The store's phones: pair a trusted phone with a QR code, confirm or decline a phone that
/// scanned, revoke a device, and check an operation's outcome.
/// </summary>
public static class CompanionsSheet
{
    /// <summary>
    /// Completes only when the dialog closes; every hub subscription made here lasts exactly that
    /// long.
    /// </summary>
    public static async Task ShowAsync(FrameworkElement anchor, PosSession session)
    {
        var hub = session.Companions;
        var t = PosStationTexts.ForLocale(session.Locale);

        // The QR countdown, refreshed once a second while the sheet is open.
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        var countdown = Ux.Caption("");

        // Check an operation's outcome by its id; it stays enabled with nothing paired.
        var outcomeInput = Ux.Input("pos-station-outcome-input", t.OutcomeHint);

        // Attached after the hub subscription and detached in the same finally block, so it lives
        // only while the sheet is open.
        var money = new CompanionsMoney(anchor, session);

        // Send the sale to a phone; shown only while the service is on.
        var take = Ux.Button("📱 " + PhoneHandoffTexts.ForLocale(session.Locale).HandoffTitle,
                             "pos-station-handoff",
                             () => PhoneHandoffSheet.ShowAsync(anchor, session, "pos"),
                             ButtonKind.Primary);

        // Every answered check stays listed, its status beside it.
        var outcomeLines = new StackPanel();
        // Built once and not part of the per-view rebuild; only its result lines are refilled by
        // OnView.
        var outcome = Ux.Group("pos-station-outcome",
            Ux.Column(6, Ux.Section(t.OutcomeTitle), Ux.Row(Ux.Wide(outcomeInput), Ux.Button(t.OutcomeCheck, "pos-station-outcome-check",
                () => hub.CheckOutcomeAsync(outcomeInput.Text), ButtonKind.Normal)), outcomeLines),
            t.OutcomeTitle);

        // Of these children only host is replaced per view; take, money.Root and outcome keep
        // their identity.
        Control content = new ScrollViewer
        {
            Content = Ux.Column(12, take, host, money.Root, outcome),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 640d,
            MinWidth = 460,
        };

        var dialog = new GarvoraDialog
        {
            Title = t.Title,
            Content = content,
            PrimaryText = t.Close,
            PrimaryTestId = "pos-station-close",
            ShowSecondary = false,
            CloseTestId = "pos-station-dismiss",
        }.TestId("pos-station-sheet");

        // Between hub views, the timer recomputes the text from the latest view with Now set to
        // the current Unix second, so the countdown moves without a full rebuild.
        var tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        tick.Tick += (_, _) => countdown.Text = CountdownText(hub.View with { Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, t);

        // Subscribing before the first render means a view that arrives between the render and
        // Watch(true) still gets drawn.
        hub.Changed += OnChanged;
        OnView(hub.View);
        hub.Watch(true);
        money.Attach();
        tick.Start();
        try
        {
            // The finally block also runs if the dialog throws, so the timer, the money section
            // and the hub subscription never outlive the sheet.
            await GarvoraDialogs.ShowAsync(anchor, dialog);
        }
        finally
        {
            tick.Stop();
            money.Detach();
            hub.Changed -= OnChanged;
            hub.Watch(false);
        }

        // A view lands off the dispatcher; the dialog is already open — rebuild in place.
        void OnChanged(StationHubView v) =>
            anchor.Dispatcher.BeginInvoke(new Action(() => OnView(v)));

        void OnView(StationHubView v)
        {
            // The whole pairing area is rebuilt; Build moves the shared countdown caption out of
            // the old tree first.
            host.Content = Build(anchor, session, v, t, countdown);

            // Hidden, not greyed, unless the service is on.
            take.Visibility = v.Mode == StationMode.On ? Visibility.Visible : Visibility.Collapsed;
            money.SetMode(v.Mode);
            // Cleared and refilled, so the lines always match v.Outcomes exactly.
            outcomeLines.Children.Clear();
            foreach (var o in v.Outcomes)
                outcomeLines.Children.Add(Ux.Group("pos-station-outcome-" + o.OpId,
                    Ux.Text($"{o.OpId} — {t.OutcomeLine(o)}", "Garvora.Text.Caption", null, false, true)));
        }
    }

    /// <summary>
    /// With no QR state the caption is empty, and a scanned code shows the scanned text. Any other
    /// state shows the seconds left while they are positive; at 0 it falls back to the preparing
    /// text.
    /// </summary>
    static string CountdownText(StationHubView v, PosStationTexts t) =>
        v.QrState switch
        {
            null => string.Empty,
            "pending_confirmation" => t.QrScanned,
            _ => v.QrSecondsLeft > 0 ? t.ExpiresIn(v.QrSecondsLeft) : t.QrPreparing,
        };

    /// <summary>
    /// Rebuilt on every view; the lists beneath it are live.
    /// </summary>
    static UIElement Build(FrameworkElement anchor, PosSession session, StationHubView v, PosStationTexts t, TextBlock countdown)
    {
        var hub = session.Companions;
        var col = new StackPanel();

        // No bridge, off, or not yet known: nothing to pair with, only a banner saying why.
        switch (v.Mode)
        {
            // An early return leaves only the banner, so QR, pending and device sections are
            // skipped.
            case StationMode.NoBridge:
                Add(Ux.Banner(t.ModeNoBridge, BannerTone.Warning, "pos-station-mode"));
                return col;
            case StationMode.Unknown or StationMode.Off:
                // Unknown reuses the preparing text, as the mode is not yet reported.
                Add(Ux.Banner(v.Mode == StationMode.Off ? t.ModeOff : t.QrPreparing, BannerTone.Info, "pos-station-mode"));
                return col;
        }

        Add(Ux.Caption(t.ServiceNote));

        // An error wins over a notice; a notice is shown only when it maps to non-empty text.
        if (v.Error is { } err)
            Add(Ux.Banner(t.Reason(err), BannerTone.Error, "pos-station-error"));
        else if (t.Notice(v.Notice) is { Length: > 0 } notice)
            Add(Ux.Banner(notice, BannerTone.Success, "pos-station-notice"));

        // The waiter app by default; a code names the app it is for.
        var app = v.Qr?.App ?? "waiter";
        // Picking either option requests a fresh QR for that app; the selection follows the app of
        // the current code.
        Add(Ux.Segmented("pos-station-qr-app", t.QrFor,
            ($"{t.QrFor} {t.AppWaiter}", app == "waiter", () => hub.NewQrAsync("waiter")),
            ($"{t.QrFor} {t.AppPos}", app == "pos", () => hub.NewQrAsync("pos"))));

        // WPF gives an element only one logical parent, so the reused caption is removed from the
        // previous tree before being added again below.
        countdown.Text = CountdownText(v, t);
        Detach(countdown);

        // Once a phone has scanned, the code is hidden, and a blank 240×240 border keeps the
        // layout from jumping.
        var qrView = v.Qr is { } qr && v.QrState != "pending_confirmation"
            ? QrCode(qr.Url, 240)
            : (UIElement)new Border { Width = 240, Height = 240 };   // hold the space
        if (qrView is FrameworkElement sized) sized.HorizontalAlignment = HorizontalAlignment.Center;

        var qrCaption = Ux.Caption(t.ScanHint);
        // Reuses the current app, so a refresh keeps the same target; disabled while the hub is
        // busy.
        var newQr = Ux.Button(t.NewQr, "pos-station-qr-new", () => hub.NewQrAsync(app), ButtonKind.Normal, enabled: !v.Busy);
        Add(Ux.Group("pos-station-qr",
            Ux.Column(6, qrView, Ux.Group("pos-station-qr-left", countdown), qrCaption, newQr),
            t.QrFor));

        // Phones that scanned and wait for confirmation.
        if (v.Pending.Count > 0)
        {
            var list = new StackPanel();
            foreach (var p in v.Pending)
            {
                // A blank name shows the unnamed label, and a missing code shows "—", while
                // Confirm still receives the raw values.
                var name = string.IsNullOrWhiteSpace(p.Name) ? t.UnnamedPhone : p.Name;
                var code = Ux.Text(t.CodeOf((p.ConfirmCode ?? "—")), style: "Garvora.Text.Title", bold: true);
                list.Children.Add(Ux.Group("pos-station-pending-" + p.PairId,
                    Ux.Column(6,
                        Ux.Text($"{name} · {(p.App == "pos" ? t.AppPos : t.AppWaiter)}", "Garvora.Text.Body", null, true, true),
                        Ux.Group("pos-station-pending-code-" + p.PairId, code),
                        Ux.Row(
                            Ux.Button(t.Confirm, "pos-station-pending-confirm-" + p.PairId, () => hub.ConfirmAsync(p.PairId, p.ConfirmCode, p.Name), ButtonKind.Primary, enabled: !v.Busy),
                            Spaced(Ux.Button(t.Decline, "pos-station-pending-decline-" + p.PairId, () => hub.DeclineAsync(p.PairId), ButtonKind.Normal, enabled: !v.Busy)))),
                    name));
            }
            Add(Ux.Group("pos-station-pending", Ux.Column(6, Ux.Section(t.PendingTitle), Ux.Caption(t.CodeHint), list), t.PendingTitle));
        }

        var devices = new StackPanel();
        if (v.Devices.Count == 0) devices.Children.Add(Ux.Caption(t.NoDevices));
        foreach (var d in v.Devices)
        {
            // The terminal's own device is labelled as this POS whatever its name.
            var own = d.DeviceId == v.OwnDeviceId;
            // An unnamed device shows the POS app label if its app is "pos", otherwise the
            // unnamed-phone label.
            var name = own ? t.ThisPos : (string.IsNullOrWhiteSpace(d.Name) ? d.App == "pos" ? t.AppPos : t.UnnamedPhone : d.Name);
            var who = d.SignedIn ? t.SignedInAs(d.ActorId) : t.NobodySignedIn;
            // A trusted device that is cloud-confirmed or has TrustUntil 0 gets no suffix; a
            // trusted one with a limit shows "until HH:mm"; an untrusted one shows not-trusted.
            var state = d.Trusted
                ? d.CloudConfirmed || d.TrustUntil == 0 ? string.Empty : " · " + t.Until(Clock(d.TrustUntil))
                : " · " + t.NotTrusted;
            var row = Ux.Column(2,
                Ux.Text(name, "Garvora.Text.Body", null, true, true),
                Ux.Caption(who + state));
            // Revoking goes through a confirmation dialog first.
            var revoke = Ux.Button(t.Revoke, "pos-station-device-revoke-" + d.DeviceId, () => RevokeAsync(anchor, hub, d, name, t), ButtonKind.Danger, enabled: !v.Busy);
            devices.Children.Add(Ux.Group("pos-station-device-" + d.DeviceId, Ux.Split(row, revoke), name));
        }
        Add(Ux.Group("pos-station-devices", Ux.Column(6, Ux.Section(t.DevicesTitle), devices), t.DevicesTitle));

        // This terminal pairs itself when the companion allows it.
        if (hub.Companion is { CanPair: true } comp)
        {
            // Once the companion has an identity, a note replaces the button; the name falls back
            // to "POS" when the computer name is null.
            Add(comp.Identity is not null
                ? Ux.Group("pos-station-pair-self-done", Ux.Caption(t.PairedSelf))
                : Ux.Button(t.PairSelf, "pos-station-pair-self", () => hub.PairSelfAsync(PosSession.ComputerName ?? "POS"), ButtonKind.Tonal, enabled: !v.Busy));
        }

        return col;

        void Add(UIElement e)
        {
            // Every child after the first gets a top margin of 12, keeping its other margins.
            if (e is FrameworkElement f && col.Children.Count > 0)
                f.Margin = new Thickness(f.Margin.Left, 12, f.Margin.Right, f.Margin.Bottom);
            col.Children.Add(e);
        }
    }

    /// <summary>
    /// Asks before revoking a device, then revokes it on the cashier's behalf.
    /// </summary>
    static async Task RevokeAsync(FrameworkElement? anchor, PosStationHub hub, StationDevice d, string name, PosStationTexts t)
    {
        // Declining the confirmation returns without touching the hub.
        if (!await GarvoraDialogs.ConfirmIrreversibleAsync(anchor, t.Revoke, t.RevokeQuestion(name), t.Revoke, tid: "pos-station-revoke-ask")) return;
        // The revoke is recorded as done by the cashier.
        await hub.RevokeAsync(d.DeviceId, "cashier");
    }

    static void Detach(FrameworkElement e)
    {
        // Only Panel, Decorator and ContentControl parents are handled; under any other parent the
        // element stays put.
        switch (e.Parent)
        {
            case Panel p: p.Children.Remove(e); break;
            case Decorator d: d.Child = null; break;
            case ContentControl c: c.Content = null; break;
        }
    }

    static FrameworkElement Spaced(FrameworkElement e)
    {
        // Replaces any margin the element already had.
        e.Margin = new Thickness(8, 0, 0, 0);
        return e;
    }

    static string Clock(long unix)
    {
        // Shown in the terminal's local time as 24-hour HH:mm.
        var when = DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime();
        return when.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>The pairing code, drawn as a grid of modules.</summary>
    static FrameworkElement QrCode(string text, double size)
    {
        // When no code is produced, a blank square of the same size keeps the layout.
        var qr = Garvora.Print.Render.Barcodes.Qr(text);
        if (qr is null)
            return new Border { Width = size, Height = size };

        // A 2-module quiet zone on each side: a 25-module code gives a 29-unit canvas.
        var margin = 2;
        var dim = qr.Size + margin * 2;
        var data = new GeometryGroup { FillRule = FillRule.Nonzero };
        // One 1×1 rectangle per dark module, shifted by the margin; all are drawn by a single
        // Path.
        for (var y = 0; y < qr.Size; y++)
            for (var x = 0; x < qr.Size; x++)
                if (qr[x, y])
                    data.Children.Add(new RectangleGeometry(new Rect(x + margin, y + margin, 1, 1)));
        // The geometry is frozen because it never changes after it is built.
        data.Freeze();

        var grid = new Canvas { Width = dim, Height = dim, Background = Brushes.White };
        grid.Children.Add(new System.Windows.Shapes.Path { Data = data, Fill = Brushes.Black });
        // Aliased edges keep module borders sharp when the Viewbox scales them.
        RenderOptions.SetEdgeMode(grid, EdgeMode.Aliased);

        // The Viewbox stretches the small canvas uniformly up to the requested size.
        return Ux.Group("pos-station-qr-img", new Border
        {
            Background = Brushes.White, Padding = new Thickness(8), CornerRadius = new CornerRadius(8),
            Child = new Viewbox { Width = size, Height = size, Child = grid, Stretch = Stretch.Uniform },
        }, "QR");
    }
}
