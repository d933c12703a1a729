/*
 * Builds the till's shift-task sheet entirely from the flow's current ShiftTasksUi snapshot. Open
 * creates the view, places it in the shell and only then starts loading; the constructor
 * subscribes to the flow's Changed event, and every change rebuilds the body and footer from
 * scratch. Toggle buttons hand the task back to the flow, and the result appears through a later
 * Changed refresh. OnClosed unsubscribes and sets a flag, so refreshes that were already queued do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Ui;
using DravaTra.ShiftTasks;

namespace DravaTra.App.Screens;

/// <summary>
/// The POS shift checklist sheet: today's tasks from the site's task board, each with a
/// tap-to-complete (or reopen) toggle, plus offline, stale and failure banners with a retry.
/// </summary>
public sealed class ShiftTasksView : UserControl, IPosSheet
{
    readonly PosShiftTasksFlow _flow;
    readonly PosShiftTasksTexts _t;
    readonly PosShell _shell;
    readonly string _location;
    readonly TimeZoneInfo _zone;
    readonly Action _openSite;
    readonly StackPanel _body = new();
    /// <summary>
    /// The frame receives this holder once, and each Refresh replaces only its content, so the
    /// frame itself is never rebuilt.
    /// </summary>
    readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Refreshes queued by OnChanged before OnClosed ran can still execute afterwards; this flag
    /// makes them skip.
    /// </summary>
    bool _closed;

    /// <summary>
    /// The constructor is private, so callers go through Open. It renders the current snapshot at
    /// once so the sheet has content before the first Changed event arrives.
    /// </summary>
    ShiftTasksView(PosShell shell, PosShiftTasksFlow flow, PosShiftTasksTexts t,
        string location, TimeZoneInfo zone, Action openSite)
    {
        _shell = shell;
        _flow = flow;
        _t = t;
        _location = location;
        _zone = zone;
        _openSite = openSite;
        Content = PosSheet.Frame(t.Title, _body, () => _shell.Close(this),
            AutomationId: "pos-shift-tasks-sheet", Actions: _footer,
            CloseId: "pos-shift-tasks-close");
        _flow.Changed += OnChanged;
        Refresh(_flow.Ui);
    }

    public static void Open(PosShell shell, PosShiftTasksFlow flow, PosShiftTasksTexts t,
        string location, TimeZoneInfo zone, Action openSite)
    {
        var view = new ShiftTasksView(shell, flow, t, location, zone, openSite);
        shell.Open(view, "shift-tasks", SheetPlacement.Right, 520);
        // The load is started without awaiting and after the sheet is open; the view follows its
        // progress only through Changed.
        flow.LoadAsync(location);
    }

    public void OnClosed()
    {
        _closed = true;
        _flow.Changed -= OnChanged;
        _flow.ClearMessage();
    }

    void OnChanged()
    {
        // Changed can be raised on any thread, so the rebuild is queued on the control's
        // dispatcher. It reads flow.Ui when it runs, so several queued calls all render the latest
        // state.
        Dispatcher.BeginInvoke(new Action(() => { if (!_closed) Refresh(_flow.Ui); }));
    }

    void Refresh(ShiftTasksUi st)
    {
        // Every refresh discards all rows and rebuilds them, so no element survives between two
        // states.
        _body.Children.Clear();

        var hint = Ux.Caption(_t.Hint);
        hint.TextWrapping = TextWrapping.Wrap;
        hint.Margin = new Thickness(0, 0, 0, 8);
        _body.Children.Add(hint);

        var board = st.Board;

        // A stale warning takes precedence over the offline one. For example, Stale with Failure
        // Offline shows only the stale banner, and the offline banner needs no board at all.
        if (st.Stale)
            _body.Children.Add(Spaced(Ux.Banner(_t.Stale, BannerTone.Warning, "pos-shift-tasks-stale")));
        else if (board is null && st.Failure == ShiftTasksFailure.Offline)
            _body.Children.Add(Spaced(Ux.Banner(_t.Offline, BannerTone.Warning, "pos-shift-tasks-offline")));

        // The ternary binds after the ||, so NoAccess is chosen for Rejected or for any of the
        // three error codes. For example, CouldNotLoad with "module_disabled" shows NoAccess,
        // while CouldNotLoad with no code shows LoadFailed. When a board is present, a load
        // failure instead fills the code into the Rejected text, falling back to the enum name.
        if (board is null && st.Failure is ShiftTasksFailure.CouldNotLoad or ShiftTasksFailure.Rejected)
            _body.Children.Add(Spaced(Ux.Banner(
                st.ErrorCode is "forbidden" or "access_denied" or "module_disabled"
                    || st.Failure == ShiftTasksFailure.Rejected ? _t.NoAccess : _t.LoadFailed,
                BannerTone.Error, "pos-shift-tasks-load-failed")));
        else if (board is not null && st.Failure == ShiftTasksFailure.CouldNotLoad)
            _body.Children.Add(Spaced(Ux.Banner(
                PosShiftTasksTexts.Fill(_t.Rejected, "code", st.ErrorCode ?? st.Failure.ToString()),
                BannerTone.Error, "pos-shift-tasks-error")));

        // Retry appears only with no board, some failure and no load in progress, so the button
        // cannot start a second load while one is running.
        if (board is null && st.Failure != ShiftTasksFailure.None && !st.Loading)
        {
            _body.Children.Add(Spaced(Ux.Button(_t.Retry, Ux.Id("pos-shift-tasks-retry"),
                () => _flow.LoadAsync(_location),
                ButtonKind.Normal, enabled: true)));
        }

        // The loading placeholder shows only before any board exists; a reload with a board keeps
        // showing the old list.
        if (board is null && st.Loading)
        {
            _body.Children.Add(Ux.Group("pos-shift-tasks-loading",
                Ux.Caption(_t.Loading), _t.Loading));
        }

        if (board is not null)
        {
            // Today is taken in the site's zone rather than the machine's. For example, 23:30 UTC
            // already counts as the next day in a UTC+2 zone.
            var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, _zone).DateTime);
            var items = PosShiftTasks.Today(board, today, _zone);
            if (items.Count == 0)
            {
                // The empty note is added and the list group still follows it, with no rows.
                _body.Children.Add(Ux.Group("pos-shift-tasks-empty",
                    Ux.Muted(_t.Empty), _t.Empty));
            }

            var list = new StackPanel();
            foreach (var task in items)
                list.Children.Add(TaskView(task, board, today, st));
            _body.Children.Add(Ux.Group("pos-shift-tasks-list", list));
        }

        _footer.Content = PosSheet.Actions(
            Ux.Button(_t.OpenSite, Ux.Id("pos-shift-tasks-open-site"), _openSite,
                ButtonKind.Quiet, enabled: true),
            Ux.Button(_t.Close, Ux.Id("pos-shift-tasks-done"), () => _shell.Close(this),
                ButtonKind.Primary, enabled: true));
        PosWindowArrange.Apply(_footer.Content as Panel,
            PosWindowArrange.PlanOf(_shell, "cashShift"), "shiftTasks", _shell);
    }

    /// <summary>
    /// Builds one row with the title, meta line and note on the left and the toggle on the right.
    /// </summary>
    UIElement TaskView(ShiftTaskItem task, ShiftTaskBoard board, DateOnly today, ShiftTasksUi st)
    {
        // Done tasks get a check prefix and a non-bold, muted title. A blank title shows as a
        // dash, but the group's accessible name below still uses the raw title.
        var title = Ux.Text((task.IsDone ? "✓ " : "") + (string.IsNullOrWhiteSpace(task.Title) ? "—" : task.Title),
            "Garvora.Text.Body", bold: !task.IsDone);
        if (task.IsDone)
            title.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextMuted");

        var text = Ux.Column(0, title);
        var meta = Meta(task, board, today);
        if (!string.IsNullOrEmpty(meta))
        {
            var metaText = Ux.Caption(meta);
            metaText.TextWrapping = TextWrapping.Wrap;
            // An overdue task colours its whole meta line, including the tags, as danger.
            if (PosShiftTasks.IsOverdue(task, today))
                metaText.SetResourceReference(TextBlock.ForegroundProperty, "Pos.DangerText");
            text.Children.Add(metaText);
        }
        if (!string.IsNullOrWhiteSpace(task.Note))
        {
            var note = Ux.Caption(task.Note);
            note.TextWrapping = TextWrapping.Wrap;
            text.Children.Add(note);
        }

        bool busy = st.BusyTaskId == task.Id;
        // Only the task being toggled shows "…", yet every row is disabled while any toggle is in
        // flight, while the data is stale, or when the task has no Id. For example, with
        // BusyTaskId "a", row a shows "…" and all rows stay disabled until the flow clears it.
        bool enabled = !st.Stale && st.BusyTaskId is null && !string.IsNullOrEmpty(task.Id);
        var toggle = Ux.Button(busy ? "…" : task.IsDone ? _t.Reopen : "✓ " + _t.MarkDone,
            Ux.Id(task.IsDone ? "pos-shift-tasks-reopen" : "pos-shift-tasks-mark-done"),
            () => _flow.ToggleAsync(task),
            task.IsDone ? ButtonKind.Quiet : ButtonKind.Primary, enabled);
        toggle.VerticalAlignment = VerticalAlignment.Center;
        toggle.Margin = new Thickness(8, 0, 0, 0);

        var row = Ux.Split(text, toggle);
        row.Margin = new Thickness(0, 6, 0, 6);
        return Ux.Group("pos-shift-tasks-item", row, task.Title);
    }

    /// <summary>
    /// Joins parts with " · " in a fixed order: tags, then overdue or due day, high, doing,
    /// blocked, needs-more and done-by. Most of these apply only to open tasks.
    /// </summary>
    string Meta(ShiftTaskItem t, ShiftTaskBoard board, DateOnly today)
    {
        var parts = new List<string>();
        parts.AddRange(PosShiftTasks.TagsOf(t, board.Tags).Select(tag => "#" + tag.Name));
        // Overdue replaces the due day. For an open task, a due day is shown as day.month only
        // when it differs from today.
        if (PosShiftTasks.IsOverdue(t, today))
            parts.Add("⚠ " + _t.Overdue);
        else if (!t.IsDone)
        {
            var due = PosShiftTasks.DueOf(t.DueDate);
            if (due.HasValue && due.Value != today)
                parts.Add(PosShiftTasksTexts.Fill(_t.Due, "date", due.Value.ToString("dd.MM", CultureInfo.InvariantCulture)));
        }
        if (t.IsHigh && !t.IsDone) parts.Add("❗ " + _t.High);
        if (t.IsDoing) parts.Add(_t.Doing);
        // A non-null BlockedNote marks the task blocked. An empty note shows the label alone, with
        // no colon.
        if (t.BlockedNote is { } blocked && !t.IsDone)
            parts.Add("⏸ " + _t.Blocked + (blocked.Length > 0 ? ": " + blocked : ""));
        if (t.DoneNeedsMore && !t.IsDone) parts.Add(_t.NeedsMore);
        // Done-by is shown only when the name is non-empty and DoneTime yields a value. Name and
        // time are filled into the same template one after the other.
        if (t.IsDone && t.DoneBy is { Name.Length: > 0 } by
            && PosShiftTasks.DoneTime(t, _zone) is { } when)
        {
            parts.Add(PosShiftTasksTexts.Fill(PosShiftTasksTexts.Fill(_t.DoneBy, "name", by.Name), "time", when));
        }
        return string.Join(" · ", parts);
    }

    static UIElement Spaced(UIElement e)
    {
        // Only FrameworkElements get the vertical margin of 4; other elements pass through
        // unchanged.
        if (e is FrameworkElement f) f.Margin = new Thickness(0, 4, 0, 4);
        return e;
    }
}
