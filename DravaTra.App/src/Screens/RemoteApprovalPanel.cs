/*
 * Renders a refund panel's remote-approval zone from the current phase of a RemoteApprovalFlow,
 * clearing and rebuilding its whole body on every Changed event. Flow events are handed to the
 * dispatcher with BeginInvoke and skipped once Detach has cleared the attached flag, so a replaced
 * panel stops drawing. While Waiting, a one-second DispatcherTimer rewrites only the countdown
 * caption kept in _left. Buttons call back into the flow (send, cancel, retry, ask again), and its
 * next Changed event drives the next render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Ui;
using DravaTra.Host;

namespace DravaTra.App.Screens;

/// <summary>The whole remote-approval zone of a refund panel — the ask button
/// while Idle, a busy line while Sending or Applying, a compact inline block
/// while Waiting, and the apply failure / final states. <c>Detach</c>
/// unsubscribes from the flow so a replaced panel never re-renders.</summary>
public sealed class RemoteApprovalPanel : UserControl {
    private readonly RemoteApprovalFlow _flow;
    private readonly RemoteApprovalTexts _t;
    private readonly StackPanel _body = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Checked inside the dispatched callback, not when the event fires, so a render queued before
    /// Detach but run after it is skipped.
    /// </summary>
    private bool _attached = true;
    /// <summary>
    /// The countdown caption of the current Waiting render; null in every other phase, which makes
    /// UpdateLeft a no-op.
    /// </summary>
    private TextBlock? _left;

    public RemoteApprovalPanel(RemoteApprovalFlow flow, RemoteApprovalTexts texts) {
        _flow = flow;
        _t = texts;
        Content = _body;
        // The container itself takes no focus.
        IsTabStop = false;
        Focusable = false;
        _flow.Changed += OnChanged;
        _tick.Tick += (_, _) => UpdateLeft();
        // Draws the flow's phase at construction, before any Changed event arrives.
        Render();
    }

    /// <summary>Unsubscribes from the flow and stops the countdown, so no
    /// stale panel ever re-renders into a body that has moved on.</summary>
    public void Detach() {
        _attached = false;
        _flow.Changed -= OnChanged;
        _tick.Stop();
    }

    /// <summary>
    /// The phase argument is ignored; Render reads _flow.Current when the callback runs, so several
    /// queued callbacks all draw the latest phase.
    /// </summary>
    private void OnChanged(RemoteApprovalFlow.Phase next) =>
        Dispatcher.BeginInvoke(new Action(() => { if (_attached) Render(); }));

    private void UpdateLeft() {
        if (_left is null || _flow.Current is not RemoteApprovalFlow.Phase.Waiting w) return;
        // When LeftLabel returns null the caption keeps its previous text; otherwise the label
        // replaces {time} in the ExpiresIn template.
        var label = RemoteApprovalFlow.LeftLabel(w.Request.ExpiresAt, DateTimeOffset.UtcNow);
        if (label is not null) _left.Text = _t.ExpiresIn.Replace("{time}", label);
    }

    private void Render() {
        // Clearing the body, dropping _left and stopping the timer first means no tick can write
        // into a caption from an earlier render; only the Waiting branch restarts the timer.
        _body.Children.Clear();
        _left = null;
        _tick.Stop();
        // Nothing is shown while the flow is not ready and still idle.
        if (_flow.Ready is false && _flow.Current is RemoteApprovalFlow.Phase.Idle)
            return;
        _body.Children.Add(Ux.Divider());
        switch (_flow.Current) {
            case RemoteApprovalFlow.Phase.Idle:
                var hint = new StackPanel();
                var comm = Ux.Caption(_t.AskAdminHint);
                comm.TextWrapping = TextWrapping.Wrap;
                hint.Children.Add(comm);
                // Seeded from _flow.Note, so a re-render keeps what was typed.
                var note = Ux.Input(Ux.Id("pos-remote-approval-note"), _t.NoteLabel, _flow.Note);
                // Each keystroke pushes the full text into the flow.
                note.TextChanged += (_, _) => _flow.SetNote(note.Text);
                hint.Children.Add(Ux.Labeled(_t.NoteLabel, note));
                hint.Children.Add(Ux.Wide(Ux.Button(
                    "📞 " + _t.AskAdmin, Ux.Id("pos-remote-approval-ask"), () => _ = _flow.SendAsync(),
                    ButtonKind.Tonal)));
                _body.Children.Add(Ux.Group("pos-remote-approval", hint, _t.AskAdmin));
                break;
            case RemoteApprovalFlow.Phase.Sending:
            case RemoteApprovalFlow.Phase.Applying:
                // Applying names who decided the request; Sending shows the send label with an
                // ellipsis.
                var busy = _flow.Current is RemoteApprovalFlow.Phase.Applying a
                    ? _t.ApprovedApplying.Replace("{name}", _t.Person(a.Request.DecidedBy))
                    : _t.Send + "…";
                _body.Children.Add(Ux.Group(
                    "pos-remote-approval-busy", Ux.Text(busy, "Garvora.Text.Body"), busy));
                break;
            case RemoteApprovalFlow.Phase.Waiting w:
                var wait = new StackPanel();
                wait.Children.Add(Ux.Text(_t.WaitingTitle, "Garvora.Text.Body", bold: true));
                var waitHint = Ux.Caption(_t.WaitingHint);
                waitHint.TextWrapping = TextWrapping.Wrap;
                wait.Children.Add(waitHint);
                // Created empty and filled at once by UpdateLeft, so the countdown shows before
                // the first tick.
                _left = Ux.Caption("");
                wait.Children.Add(_left);
                UpdateLeft();
                if (w.Unsaved)
                    wait.Children.Add(Ux.Caption(_t.UnsavedNote));
                wait.Children.Add(Ux.Wide(Ux.Button(
                    _t.CancelRequest, Ux.Id("pos-remote-approval-cancel"), _flow.Cancel,
                    ButtonKind.Quiet)));
                _body.Children.Add(Ux.Group("pos-remote-approval-waiting", wait, _t.WaitingTitle));
                // Started only after _left exists, so every tick has a caption to update.
                _tick.Start();
                break;
            case RemoteApprovalFlow.Phase.ApplyFailed:
                var af = new StackPanel();
                af.Children.Add(MoneyUx.ToneLine(_t.ErrorGeneric, BannerTone.Error, "Pos.Text.Caption"));
                af.Children.Add(Ux.Row(
                    Ux.Button(_t.Retry, Ux.Id("pos-remote-approval-apply-retry"),
                              () => _ = _flow.RetryApplyAsync(), ButtonKind.Tonal),
                    Ux.Button(_t.Close, Ux.Id("pos-remote-approval-close"), _flow.Cancel,
                              ButtonKind.Quiet)));
                _body.Children.Add(Ux.Group(
                    "pos-remote-approval-apply-failed", af, _t.ErrorGeneric));
                break;
            case RemoteApprovalFlow.Phase.Final f:
                var fin = new StackPanel();
                var finText = _t.FinalText(f);
                var line = MoneyUx.ToneLine(finText, f.IsError ? BannerTone.Error : BannerTone.Neutral, "Pos.Text.Caption");
                line.TextWrapping = TextWrapping.Wrap;
                fin.Children.Add(line);
                var detail = _t.FinalDetail(f);
                if (detail is not null) fin.Children.Add(Ux.Caption(detail));
                var actions = new StackPanel {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 6, 0, 0),
                };
                // Ask again appears only when the final state allows a retry; Close is always
                // offered, and it calls the same Cancel as the waiting state.
                if (f.CanRetry)
                    actions.Children.Add(Ux.Button(
                        _t.AskAgain, Ux.Id("pos-remote-approval-again"), _flow.Again, ButtonKind.Tonal));
                actions.Children.Add(Ux.Button(
                    _t.Close, Ux.Id("pos-remote-approval-close"), _flow.Cancel, ButtonKind.Quiet));
                fin.Children.Add(actions);
                _body.Children.Add(Ux.Group("pos-remote-approval-final", fin, finText));
                break;
        }
    }
}
