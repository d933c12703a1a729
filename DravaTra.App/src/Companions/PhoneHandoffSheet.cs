/*
 * Runs a modal dialog that walks a desk station through pairing a phone: a QR code is shown, a
 * countdown ticks, and once the phone answers, the cashier compares a confirm code and then
 * approves, picks a role or declines. ShowAsync wires the model's Changed event to a rebuild of
 * the whole dialog body, so every view change replaces the content of one host control. A
 * one-second timer only refreshes a shared countdown label in place. Build picks the body by
 * phase, Pending lays out the confirm step, Admin and QrCode draw QR images, and Detach lets the
 * countdown label move between builds. The timer, the subscription and the model are released in
 * nested finally blocks once the dialog closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Print.Render;
using Garvora.UI.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Ux = DravaTra.App.Ui.Ux;

namespace DravaTra.App.Companions;

/// <summary>
/// Desk-phone handoff as a modal dialog: shows a QR for the phone to scan, then the confirm
/// state of the pairing; <see cref="PhoneHandoffModel"/> owns the exchange. Layout in code only
/// through the shared Pos.App.Ui.Ux helpers.
/// </summary>
public static class PhoneHandoffSheet
{
    /// <summary>
    /// Edge length in device-independent units of the main pairing QR; the admin QR in Admin uses
    /// 180 instead.
    /// </summary>
    private const double QrSize = 340;

    public static async Task ShowAsync(FrameworkElement anchor, PosSession session, string app = "pos")
    {
        PhoneHandoffTexts t = PhoneHandoffTexts.ForLocale(session.Locale);
        PosStationTexts pst = PosStationTexts.ForLocale(session.Locale);
        // Created before the outer try, so the outer finally disposes it even if building the
        // dialog throws.
        var model = PhoneHandoffSession.Model(session);
        try
        {
            // The model's View drives one ContentControl; the countdown label ticks between builds.
            var host = new ContentControl { IsTabStop = false, Focusable = false };
            // One caption instance lives across all rebuilds, so the timer can update its text
            // without a rebuild; Build re-parents it on each Showing render.
            var countdown = Ux.Caption("");
            void Render(PhoneHandoffView v) => host.Content = Build(model, v, t, pst, countdown,
                x => PhoneHandoffSession.StationLine(session, x), c => PhoneHandoffSession.AdminUrl(session, c));
            var scroll = new ScrollViewer { Content = host, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 720, MinWidth = 480 };
            var dlg = new GarvoraDialog
            {
                Title = t.HandoffTitle,
                Content = scroll,
                PrimaryText = pst.Close,
                PrimaryTestId = "pos-phone-handoff-close",
                ShowSecondary = false,
                CloseTestId = "pos-phone-handoff-dismiss",
            }.TestId("pos-phone-handoff");
            var tick = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // The tick reads model.View fresh each second, so a new QR or phase change is picked
            // up; outside Showing the label is blanked.
            tick.Tick += (_, _) => countdown.Text = Countdown(model.View, t);
            // Changed may be raised off the UI thread; BeginInvoke queues the rebuild on the
            // anchor's dispatcher, since WPF elements may only be touched from their own thread.
            void OnChanged(PhoneHandoffView v) => anchor.Dispatcher.BeginInvoke(new Action(() => Render(v)));
            // Subscribing before the first Render and before OpenAsync means no change raised
            // while opening is missed.
            model.Changed += OnChanged;
            Render(model.View);
            model.OpenAsync(app, true);
            tick.Start();
            try
            {
                // Awaits until the dialog closes by any button. The inner finally then stops the
                // timer and unsubscribes before the outer finally disposes the model, so no late
                // rebuild targets a closed dialog.
                await GarvoraDialogs.ShowAsync(anchor, dlg);
            }
            finally
            {
                tick.Stop();
                model.Changed -= OnChanged;
            }
        }
        finally
        {
            if (model != null) await model.DisposeAsync();
        }
    }

    /// <summary>
    /// For example, Showing with SecondsLeft 45 gives t.ExpiresIn(45), and SecondsLeft 0 or less
    /// gives the expired text; any other phase yields an empty string.
    /// </summary>
    private static string Countdown(PhoneHandoffView v, PhoneHandoffTexts t) => v.Phase == HandoffPhase.Showing
        ? (v.SecondsLeft > 0 ? t.ExpiresIn(v.SecondsLeft) : t.QrExpired)
        : "";

    // --- rendering ----------------------------------------------------------------------

    private static UIElement Build(PhoneHandoffModel model, PhoneHandoffView v, PhoneHandoffTexts t,
        PosStationTexts pst, TextBlock countdown, Func<PhoneHandoffView, string> stationLine, Func<string, string> adminUrl)
    {
        var col = new StackPanel();
        void Add(UIElement e)
        {
            // Every child after the first gets a 12-unit top margin and keeps its own left, right
            // and bottom margins; elements that are not FrameworkElements keep theirs.
            if (e is FrameworkElement f && col.Children.Count > 0)
                f.Margin = new Thickness(f.Margin.Left, 12, f.Margin.Right, f.Margin.Bottom);
            col.Children.Add(e);
        }

        Add(Ux.Caption(t.HandoffIntro));
        Add(Ux.Group("pos-phone-handoff-station", Ux.Text(stationLine(v), "Garvora.Text.Section", label: true), null));

        // The app switch issues a new QR only in these settled phases. During Issuing, Checking,
        // Ready or Working the click does nothing, though the segment still renders with the
        // current app selected.
        bool idle = v.Phase == HandoffPhase.Unavailable || v.Phase == HandoffPhase.Showing || v.Phase == HandoffPhase.Done
            || v.Phase == HandoffPhase.Declined || v.Phase == HandoffPhase.Failed;
        Add(Ux.Segmented("pos-phone-handoff-app", t.HandoffApp,
            (t.AppPos, v.App == "pos", () => { if (idle) model.NewQrAsync("pos"); }),
            (t.AppWaiter, v.App == "waiter", () => { if (idle) model.NewQrAsync("waiter"); })));
        // One retry button is built per render and disabled while the view is busy; only the
        // phases that offer a retry place it.
        var againBtn = Ux.Button(t.NewQr, "pos-phone-handoff-issue", () => model.NewQrAsync(), ButtonKind.Normal, !v.Busy);

        switch (v.Phase)
        {
            case HandoffPhase.Unavailable:
                Add(Ux.Banner(v.Mode == StationMode.NoBridge ? t.NoBridge : t.StationOff, BannerTone.Warning, "pos-phone-handoff-error"));
                break;
            case HandoffPhase.Issuing:
                Add(Ux.Caption(pst.QrPreparing));
                break;
            case HandoffPhase.Showing:
            {
                countdown.Text = Countdown(v, t);
                FrameworkElement qr = QrCode(v.QrText ?? "", QrSize, "pos-phone-handoff-qr-img");
                qr.HorizontalAlignment = HorizontalAlignment.Center;
                // A WPF element may have only one parent, so the label is removed from the
                // previous build's tree before joining the new column; otherwise adding it would
                // throw.
                Detach(countdown);
                var qrPanel = Ux.Column(8, qr, Ux.Group("pos-phone-handoff-expires", countdown, null), Ux.Caption(t.WaitingPhone));
                if (!v.QrHttps) qrPanel.Children.Add(Ux.Banner(t.QrAppOnly, BannerTone.Info, "pos-phone-handoff-appform"));
                qrPanel.Children.Add(againBtn);
                Add(Ux.Group("pos-phone-handoff-qr", qrPanel, t.HandoffTitle));
                break;
            }
            // The when guard covers all three phases; if Pair is null, the phase drops to default
            // and shows an error banner.
            case HandoffPhase.Checking or HandoffPhase.Ready or HandoffPhase.Working when v.Pair is { } pair:
                Add(Pending(model, v, pair, t, pst, adminUrl));
                break;
            case HandoffPhase.Done:
            {
                Add(Ux.Banner(v.Done?.SignedIn == true ? t.DoneWithLogin : t.DonePaired, BannerTone.Success, "pos-phone-handoff-done"));
                if (v.AdminCode is { } code) Add(Admin(adminUrl, code, t));
                Add(againBtn);
                break;
            }
            case HandoffPhase.Declined:
                Add(Ux.Banner(t.Declined, BannerTone.Info, "pos-phone-handoff-declined"));
                Add(againBtn);
                break;
            // Catches Failed and any phase not matched above; when there is no Error, it shows the
            // expired-QR text.
            default: // Error
                Add(Ux.Banner(v.Error is { } e ? pst.Reason(e) : t.QrExpired, BannerTone.Error, "pos-phone-handoff-error"));
                Add(againBtn);
                break;
        }
        return col;
    }

    private static UIElement Pending(PhoneHandoffModel model, PhoneHandoffView v, HandoffPair p,
        PhoneHandoffTexts t, PosStationTexts pst, Func<string, string> adminUrl)
    {
        // Blank or whitespace-only names fall back to the unnamed-phone text.
        string device = string.IsNullOrWhiteSpace(p.Name) ? pst.UnnamedPhone : p.Name;
        var code = Ux.Text(p.ConfirmCode ?? "—", "Garvora.Text.Title", label: true);
        code.FontSize = 40;
        code.HorizontalAlignment = HorizontalAlignment.Center;
        var col = Ux.Column(8, Ux.Text(t.Asks(device), "Garvora.Text.Body", label: true),
            Ux.Caption(t.CompareCode), Ux.Group("pos-phone-handoff-confirm-code", code, p.ConfirmCode ?? ""));
        if (p.DeviceLogin?.UserCode is { } login) col.Children.Add(Ux.Group("pos-phone-handoff-login", Ux.Caption(t.LoginLine(login)), null));

        // Action buttons are enabled only in Ready when not busy; in Working and Checking they
        // render disabled.
        bool working = v.Phase == HandoffPhase.Ready && !v.Busy;
        if (v.Phase == HandoffPhase.Checking) col.Children.Add(Ux.Caption(t.Checking));

        var decision = v.Plan?.Decision;
        // AskCashier offers up to three choices: Device and Self only when the plan's card allows
        // them, None always.
        if (decision?.Action == HandoffAction.AskCashier)
        {
            // The owning cashier decides here.
            var card = v.Plan!.Card;
            var choices = new WrapPanel();
            if (card?.DeviceAllowed == true) choices.Children.Add(Spaced(Ux.Button(t.AsDevice, "pos-phone-handoff-as-device", () => model.ConfirmAsync(HandoffChoice.Device), ButtonKind.Primary, working)));
            if (card?.SelfOk == true) choices.Children.Add(Spaced(Ux.Button(t.AsSelf, "pos-phone-handoff-as-self", () => model.ConfirmAsync(HandoffChoice.Self), ButtonKind.Tonal, working)));
            choices.Children.Add(Spaced(Ux.Button(t.AsNone, "pos-phone-handoff-as-none", () => model.ConfirmAsync(HandoffChoice.None), ButtonKind.Normal, working)));
            col.Children.Add(Ux.Group("pos-phone-handoff-ask", Ux.Column(6, Ux.Section(t.AskAs), choices), t.AskAs));
        }
        else
        {
            // AskCashier is already excluded in this branch, so the combined label appears only
            // for ApproveDevice.
            bool withLogin = decision?.Action is HandoffAction.ApproveDevice or HandoffAction.AskCashier;
            col.Children.Add(Ux.Button(withLogin ? t.ConfirmPhoneAndLogin : t.ConfirmPhone, "pos-phone-handoff-approve",
                () => model.ConfirmAsync(), ButtonKind.Primary, working));
        }
        // The reason is shown only when a decision exists and its action is neither approve nor
        // ask; the text is selectable.
        if (decision?.Reason is { } reason && decision.Action is not (HandoffAction.ApproveDevice or HandoffAction.AskCashier))
            col.Children.Add(Ux.Group("pos-phone-handoff-reason",
                Ux.Text(reason, "Garvora.Text.Caption", label: false, selectable: true), null));

        if (v.AdminCode is { } adminCode) col.Children.Add(Admin(adminUrl, adminCode, t));
        // Decline stays enabled during Checking as well as in the enabled Ready state.
        col.Children.Add(Ux.Button(t.Decline, "pos-phone-handoff-decline", () => model.DeclineAsync(),
            ButtonKind.Quiet, working || v.Phase == HandoffPhase.Checking));
        return Ux.Group("pos-phone-handoff-pending", col, t.Asks(device));
    }

    private static UIElement Admin(Func<string, string> adminUrl, string code, PhoneHandoffTexts t)
    {
        // Encodes the URL that adminUrl builds from the code, drawn at 180 units.
        FrameworkElement qr = QrCode(adminUrl(code), 180, "pos-phone-handoff-admin-qr");
        qr.HorizontalAlignment = HorizontalAlignment.Center;
        var col = Ux.Column(6, Ux.Caption(t.AdminLine(code)), qr);
        return Ux.Group("pos-phone-handoff-admin", col, t.AdminCodeAlt);
    }

    private static void Detach(FrameworkElement e)
    {
        // The shared label may still sit in the tree of an earlier build.
        if (e.Parent is Panel p) p.Children.Remove(e);
        else if (e.Parent is Decorator d) d.Child = null;
        else if (e.Parent is ContentControl c) c.Content = null;
    }

    private static FrameworkElement Spaced(FrameworkElement e)
    {
        // The right and bottom margin of 8 spaces buttons both along a row and between wrapped
        // rows.
        e.Margin = new Thickness(0, 0, 8, 8);
        return e;
    }

    private static FrameworkElement QrCode(string text, double size, string testId)
    {
        QrMatrix? m = Barcodes.Qr(text);
        // Text that cannot be encoded yields an empty box of the same size, so the layout does not
        // shift.
        if (m == null) return new Border { Width = size, Height = size };
        const int q = 2; // quiet zone in modules
        // For example, a 21-module matrix gives n = 25 canvas units; the Viewbox then scales it to
        // QrSize 340, about 13.6 units per module.
        int n = m.Size + 2 * q;
        // Modules merge into one filled geometry; EdgeMode.Aliased keeps steps crisp. The quiet
        // zone is the white surround.
        var g = new GeometryGroup { FillRule = FillRule.Nonzero };
        // Only dark modules become rectangles, offset by q so the white quiet zone stays on every
        // side.
        for (int y = 0; y < m.Size; y++)
            for (int x = 0; x < m.Size; x++)
                if (m[x, y])
                    g.Children.Add(new RectangleGeometry(new System.Windows.Rect(x + q, y + q, 1, 1)));
        // Freezing makes the geometry read-only, which lets WPF render it without change tracking.
        g.Freeze();
        var canvas = new Canvas { Width = n, Height = n, Background = Brushes.White };
        canvas.Children.Add(new System.Windows.Shapes.Path { Data = g, Fill = Brushes.Black });
        RenderOptions.SetEdgeMode(canvas, EdgeMode.Aliased);
        // The white padded border adds space beyond the quiet zone, keeping the code on white
        // whatever the surrounding background.
        var frame = new Border { Background = Brushes.White, Padding = new Thickness(10), CornerRadius = new CornerRadius(8), Child = new Viewbox { Child = canvas, Width = size, Height = size, Stretch = Stretch.Uniform } };
        return Ux.Group(testId, frame, "QR");
    }
}
