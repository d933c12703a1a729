// Time clock sheet. The view only mirrors the DravaTra.TimeClock.PosTimeClockFlow view model and forwards a
// tap(row, action) or a PIN submission to it.
using System.Globalization;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;

using Garvora.Orders.Shift;
using DravaTra.App.Ui;
using DravaTra.TimeClock;

namespace DravaTra.App.Screens;

/// <summary>
/// Rebuilds its whole body from the flow's Ui state on every Changed event, so no row or banner is
/// kept between refreshes except the PIN box.
/// </summary>
public sealed class TimeClockView : UserControl, IPosSheet
{
    private readonly PosTimeClockFlow _flow;
    private readonly PosTimeClockTexts _t;
    private readonly bool _lead;
    private readonly PosShell _shell;
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// A single PasswordBox that is reused across refreshes, so digits already typed survive a
    /// rebuild triggered by an unrelated change.
    /// </summary>
    private readonly PasswordBox _pin = new() { MaxLength = 8 };
    /// <summary>
    /// Holds the Sub of the person the PIN box was last cleared for. RenderPin compares against it
    /// so the box is cleared only when the prompt moves to someone else.
    /// </summary>
    private string? _pinFor;
    /// <summary>
    /// Holds the row of the most recent action tap. The leave-anyway button re-sends the clock-out
    /// for this row.
    /// </summary>
    private ClockRow? _lastRow;
    /// <summary>
    /// Set in OnClosed so that refreshes already queued on the dispatcher do nothing once the sheet
    /// is gone.
    /// </summary>
    private bool _closed;

    private TimeClockView(PosShell shell, PosTimeClockFlow flow, PosTimeClockTexts t, PosClockRoute route,
        bool lead)
    {
        _shell = shell;
        _flow = flow;
        _t = t;
        _lead = lead;

        AutomationProperties.SetAutomationId(_pin, "pos-time-clock-pin");
        AutomationProperties.SetName(_pin, t.Pin);
        _pin.ToolTip = t.Pin;

        string title = route == PosClockRoute.Self ? t.TitleSelf : t.TitleHall;
        Content = PosSheet.Frame(title, _body, Dismiss, "pos-time-clock-sheet", _footer, "pos-time-clock-close",
            null, true, true);

        // Subscribing before the first Refresh means any change raised after this point is picked
        // up. The direct Refresh draws the current state without waiting for an event.
        _flow.Changed += OnChanged;
        Refresh(_flow.Ui);
    }

    /// <summary>Opens the time-clock sheet and starts the flow for the given route.</summary>
    public static void Open(PosShell shell, PosTimeClockFlow flow, PosTimeClockTexts t, PosClockRoute route,
        bool lead)
    {
        // The view is built, and so subscribed, before OpenAsync starts. Its task is not awaited
        // here, and progress reaches the view only through Changed.
        TimeClockView view = new(shell, flow, t, route, lead);
        shell.Open(view, "time-clock", SheetPlacement.Right, 520);
        flow.OpenAsync(route);
    }

    /// <summary>
    /// Dismissal is blocked while any row has a request in flight.
    /// </summary>
    public bool CanDismiss => _flow.Ui.BusySub is null;

    public bool OnEnter()
    {
        // Enter submits only while a PIN prompt is shown, but it always returns true, so the key
        // is consumed either way.
        if (_flow.Ui.PinFor is not null) { Submit(); }
        return true;
    }

    public bool OnBack()
    {
        // Without a PIN prompt this returns false and leaves the key unhandled. With a prompt,
        // Back cancels the PIN rather than the sheet.
        if (_flow.Ui.PinFor is null) { return false; }
        _flow.CancelPin();
        return true;
    }

    public void OnClosed()
    {
        _closed = true;
        // Unsubscribes before closing the flow, so changes raised by Close do not schedule further
        // refreshes.
        _flow.Changed -= OnChanged;
        _pin.Clear();
        _flow.Close();
    }

    private void Dismiss()
    {
        if (!CanDismiss) { return; }
        _shell.Close(this);
    }

    private void OnChanged() =>
        Dispatcher.BeginInvoke(() => { if (!_closed) { Refresh(_flow.Ui); } });

    private void Submit()
    {
        string pin = _pin.Password;
        // The box is cleared before the async submit, so the PIN does not stay on screen while the
        // request runs.
        _pin.Clear();
        _flow.SubmitPinAsync(pin);
    }

    private bool FocusPin() => _pin.Focus();

    private void Refresh(TimeClockUi st)
    {
        bool self = st.Route == PosClockRoute.Self;
        // The order of what follows is hint, cash note, offline banner, done banner, then either
        // the PIN prompt alone or the error, load status, bucket list and Close footer.
        _body.Children.Clear();

        TextBlock hint = Ux.Caption(self ? _t.HintSelf : _lead ? _t.HintHallLead : _t.HintHall);
        hint.TextWrapping = TextWrapping.Wrap;
        _body.Children.Add(hint);

        // Stated explicitly: a clock action here is not a cash shift.
        TextBlock cashNote = Ux.Caption(_t.NotCashShift);
        cashNote.Margin = new Thickness(0, 2, 0, 10);
        _body.Children.Add(cashNote);

        if (st.Offline)
        {
            _body.Children.Add(Spaced(Ux.Banner(_t.Offline, BannerTone.Warning, "pos-time-clock-offline")));
        }

        if (st.Done is { } done)
        {
            _body.Children.Add(Spaced(Ux.Banner(_t.DoneText(done.Name, done.Action), BannerTone.Success,
                "pos-time-clock-done")));
            if (st.DoneReview is { } review)
            {
                // Only the exact value "pending" selects the pending text; any other review value
                // is shown as noted.
                string reviewText = review == "pending" ? _t.ReviewPending : _t.ReviewNoted;
                _body.Children.Add(Spaced(Ux.Banner(reviewText, BannerTone.Info, "pos-time-clock-review")));
            }
        }

        if (st.PinFor is { } who)
        {
            RenderPin(st, who);
            // In PIN mode the list and the Close footer are skipped, because RenderPin sets its
            // own Cancel and Confirm footer.
            return;
        }
        // Resetting _pinFor here means a later prompt, even for the same person, starts with an
        // empty box.
        _pinFor = null;

        if (st.Error is { } err)
        {
            // The hall route prefixes the person, giving a message like "Name: text". The self
            // route shows the text alone.
            string msg = st.ErrorName is { } n && !self ? n + ": " + _t.ErrorText(err) : _t.ErrorText(err);
            _body.Children.Add(Spaced(Ux.Banner(msg, BannerTone.Error, "pos-time-clock-error")));
            // Leave-anyway is offered only when the open-checks error allows confirmation and a
            // row was tapped in this view.
            if (err is ClockError.OpenChecks open && open.CanConfirm && _lastRow is { } row)
            {
                _body.Children.Add(Spaced(Ux.Button(_t.LeaveAnyway, Ux.Id("pos-time-clock-leave-anyway"),
                    () => _flow.ConfirmOutAsync(row), ButtonKind.Danger, st.BusySub is null)));
            }
        }

        // The loading placeholder appears only while there are no rows yet, so reloading keeps the
        // existing list visible.
        if (st.Loading && st.Rows.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-time-clock-loading", Ux.Caption(_t.Loading), _t.Loading));
        }
        else if (st.LoadFailed)
        {
            _body.Children.Add(Spaced(Ux.Banner(_t.LoadFailed, BannerTone.Error, "pos-time-clock-load-failed")));
            _body.Children.Add(Spaced(Ux.Button(_t.Retry, Ux.Id("pos-time-clock-retry"),
                () => _flow.RefreshAsync(), ButtonKind.Normal, true)));
        }
        else if (!st.Offline && !st.Loading && st.Rows.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-time-clock-empty", Ux.Muted(_t.Empty), _t.Empty));
        }

        StackPanel groups = new();
        // Buckets follow BucketOrder, and empty ones are skipped. The hall route appends a count
        // to each heading, for example "Active · 3".
        foreach (ClockBucket bucket in PosTimeClock.BucketOrder)
        {
            List<ClockRow> inBucket = st.Rows.Where(r => r.Bucket == bucket).ToList();
            if (inBucket.Count == 0) { continue; }
            TextBlock heading = Ux.Section(self ? _t.BucketLabel(bucket) : $"{_t.BucketLabel(bucket)} · {inBucket.Count}");
            heading.Margin = new Thickness(0, 10, 0, 4);
            groups.Children.Add(heading);
            foreach (ClockRow r in inBucket) { groups.Children.Add(RowView(r, st, self)); }
        }
        _body.Children.Add(Ux.Group("pos-time-clock-list", groups, null));

        _footer.Content = PosSheet.Actions(
            Ux.Button(_t.Close, Ux.Id("pos-time-clock-done-close"), Dismiss, ButtonKind.Quiet, st.BusySub is null));
    }

    private UIElement RowView(ClockRow r, TimeClockUi st, bool self)
    {
        StackPanel text = Ux.Column(0, Ux.Text(r.Name, "Garvora.Text.Body", null, true, true));
        string? detail = Detail(r, st.Zone);
        if (detail is not null) { text.Children.Add(Ux.Caption(detail)); }

        StackPanel buttons = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // Only the row whose Sub is busy shows "…" on its buttons. Every button is disabled while
        // offline or while any request is busy.
        bool busy = st.BusySub == r.Sub;
        foreach (ClockAction action in r.Actions)
        {
            // _lastRow is recorded before TapAsync so that a resulting open-checks error can offer
            // the confirmation for this row.
            Button b = Ux.Button(busy ? "…" : _t.ActionLabel(action, self), Ux.Id(ActionId(action)), () => { _lastRow = r; _flow.TapAsync(r, action); },
                action is ClockAction.In or ClockAction.BreakEnd ? ButtonKind.Primary : ButtonKind.Normal,
                !st.Offline && st.BusySub is null);
            b.Margin = new Thickness(6, 0, 0, 0);
            buttons.Children.Add(b);
        }

        DockPanel row = Ux.Split(text, buttons);
        row.Margin = new Thickness(0, 4, 0, 4);
        return Ux.Group("pos-time-clock-row", row, r.Name);
    }

    private string? Detail(ClockRow r, TimeZoneInfo zone)
    {
        // When a bucket's guard fails, for example Break without BreakSince, control falls to
        // default and the row has no detail line.
        switch (r.Bucket)
        {
            case ClockBucket.Break when r.BreakSince is { } since:
                return PosTimeClockTexts.Fill(_t.Since, "time", ShiftLogic.ClockTime(since, zone));
            case ClockBucket.Done when r.Since is { } done:
                string? end = r.Shift?.ActualEnd;
                // A Done row with a parseable ActualEnd shows a range such as "08:00–16:30".
                // Without one it falls back to the since text.
                if (end is not null && DateTimeOffset.TryParse(end, CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out DateTimeOffset at))
                {
                    return ShiftLogic.ClockTime(done, zone) + "–" + ShiftLogic.ClockTime(at, zone);
                }
                return PosTimeClockTexts.Fill(_t.Since, "time", ShiftLogic.ClockTime(done, zone));
            case ClockBucket.Hall when r.Since is { } attended:
                return PosTimeClockTexts.Fill(_t.Since, "time",
                    ShiftLogic.InZone(attended, zone).ToString("dd.MM HH:mm", CultureInfo.InvariantCulture));
            // Both planned ends are required. Fill runs twice, first replacing "from" and then
            // "to".
            case ClockBucket.Planned when r.Shift is { PlannedStart: { } start, PlannedEnd: { } until }:
                return PosTimeClockTexts.Fill(PosTimeClockTexts.Fill(_t.Planned, "from", HhMm(start, zone)), "to", HhMm(until, zone));
            case ClockBucket.Active when r.Since is { } on:
                return PosTimeClockTexts.Fill(_t.Since, "time", ShiftLogic.ClockTime(on, zone));
            default:
                return null;
        }
    }

    /// <summary>A time of day — a bare "HH:mm" is shown as it is, an absolute time is localised first.</summary>
    private static string HhMm(string raw, TimeZoneInfo zone) =>
        raw.Length > 5 && DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind, out DateTimeOffset at)
            ? ShiftLogic.ClockTime(at, zone)
            : raw;

    /// <summary>
    /// Any action other than In, Out and BreakStart maps to the break-end id.
    /// </summary>
    private static string ActionId(ClockAction a) => a switch
    {
        ClockAction.In => "pos-time-clock-in",
        ClockAction.Out => "pos-time-clock-out",
        ClockAction.BreakStart => "pos-time-clock-break-start",
        _ => "pos-time-clock-break-end",
    };

    private void RenderPin(TimeClockUi st, ClockRow who)
    {
        // The ordinal comparison means only a change of person clears the box, while a re-render
        // for the same person keeps the typed digits.
        if (!string.Equals(_pinFor, who.Sub, StringComparison.Ordinal))
        {
            _pinFor = who.Sub;
            _pin.Clear();
        }

        _body.Children.Add(Ux.Section(PosTimeClockTexts.Fill(_t.PinTitle, "name", who.Name)));
        TextBlock hint = Ux.Caption(PosTimeClockTexts.Fill(_t.PinHint, "name", who.Name));
        hint.TextWrapping = TextWrapping.Wrap;
        _body.Children.Add(hint);
        // The reused box is still attached to the labeled panel from the previous render, so it
        // must be detached before it can be placed in a new one.
        if (_pin.Parent is Panel old) { old.Children.Remove(_pin); }
        _pin.IsEnabled = st.BusySub is null;
        _body.Children.Add(Ux.Labeled(_t.Pin, _pin));
        if (st.Error is { } err)
        {
            _body.Children.Add(Spaced(Ux.Banner(_t.ErrorText(err), BannerTone.Error, "pos-time-clock-pin-error")));
        }

        // Focus is queued at Input priority so it runs after the freshly added box is in the
        // visual tree.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, FocusPin);

        bool busy = st.BusySub is not null;
        _footer.Content = PosSheet.Actions(
            Ux.Button(_t.Cancel, Ux.Id("pos-time-clock-pin-cancel"), _flow.CancelPin, ButtonKind.Quiet, !busy),
            Ux.Button(busy ? "…" : _t.Confirm, Ux.Id("pos-time-clock-pin-confirm"), Submit, ButtonKind.Primary, !busy));
    }

    private static UIElement Spaced(UIElement e)
    {
        // Any existing margin is replaced, and elements that are not FrameworkElements are
        // returned unchanged.
        if (e is FrameworkElement fe) { fe.Margin = new Thickness(0, 4, 0, 4); }
        return e;
    }
}
