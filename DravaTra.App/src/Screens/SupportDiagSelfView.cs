using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.SupportDiag;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI.Strings;

namespace DravaTra.App.Screens;

/// <summary>
/// The "Send diagnostic to support" sheet (POS-005 14.4.2): a self-triggered send from the operator's role
/// menu. It asks a single "what went wrong?" (kept optional), then sends: POS diagnostic always, plus the
/// bridge diagnostic when a remote session is live (14.2). Consent was already given by the choice, so this
/// does not ask.
/// </summary>
public sealed partial class SupportDiagSelfView : UserControl, IPosSheet
{
    readonly PosShell _shell;
    readonly DiagController _c;
    readonly bool _bridgeKnown;
    readonly TextBox _note;

    bool _sending, _withBridge;
    DiagSendStep _step;
    DiagSelfReport? _report;

    // Built once and refilled so the input keeps focus and the buttons keep their identity across a re-render
    // (how the other sheets do it); a wholesale rebuild would steal focus from the description on every step.
    readonly StackPanel _col = new(), _bar = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };

    internal SupportDiagSelfView(PosShell shell, DiagController controller, bool bridgeKnown)
    {
        _shell = shell; _c = controller; _bridgeKnown = bridgeKnown;
        _note = Ux.Input("support_diag_self_note", PosAppStrings.DiagSelfWhat, "", false, false, 200);
        _note.ToolTip = PosAppStrings.DiagSelfWhatHint;
        _note.AcceptsReturn = true;
        _note.TextWrapping = TextWrapping.Wrap;
        _note.MinHeight = 72;
        Content = PosSheet.Frame(PosAppStrings.DiagSelfAction, _col, Close, "support_diag_self_dialog", footer: _bar, wide: true);
        AutomationProperties.SetName(this, PosAppStrings.DiagSelfAction);
        Render();
    }

    /// <summary>The outcome being shown, used to pick the result copy. Null until the send returns.</summary>
    internal DiagSelfReport? Report => _report;

    /// <summary>
    /// While a send runs, close requests are ignored; the result pane reopens the way out.
    /// </summary>
    void Close() { if (!_sending) _shell.Close(this); }

    void Render()
    {
        _col.Children.Clear();
        _bar.Children.Clear();
        // The form returns before the scroll reset, so typing in the description is never pulled
        // about.
        if (_sending) RenderProgress();
        else if (_report is { } r) RenderResult(r);
        else { RenderForm(); return; }
        // The fresh result is a taller document that arrives while the popup already has its height, so the
        // title could be left above the visible column; pull the scroll viewer to the top once layout settles.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => { for (DependencyObject? d = _col; d is not null; d = System.Windows.Media.VisualTreeHelper.GetParent(d)) if (d is ScrollViewer sv) { sv.ScrollToTop(); break; } });
    }

    void RenderForm()
    {
        var intro = Ux.Text(PosAppStrings.DiagSelfBody(_bridgeKnown ? PosAppStrings.DiagAndBridge : ""), "Garvora.Text.Body");
        intro.Margin = new(0, 0, 0, 12);
        _col.Children.Add(intro);
        _col.Children.Add(Ux.Labeled(PosAppStrings.DiagSelfWhat, _note));
        var hint = Ux.Caption(PosAppStrings.DiagSelfWhatHint);
        hint.Margin = new(0, 4, 0, 0);
        _col.Children.Add(hint);

        var cancel = Ux.Button(UiStrings.Cancel, "support_diag_self_cancel", Close);
        var send = Ux.Button(PosAppStrings.DiagSend, "support_diag_self_send", Send, ButtonKind.Primary);
        send.Margin = new(8, 0, 0, 0);
        _bar.Children.Add(cancel);
        _bar.Children.Add(send);
    }

    /// <summary>The sending pane asks nothing (POS-005 14.4.2); it lists the steps and marks the one in progress.</summary>
    void RenderProgress()
    {
        var list = new StackPanel();
        var title = Ux.SheetTitle(PosAppStrings.DiagProgressTitle);
        title.Margin = new(0, 0, 0, 12);
        list.Children.Add(title);
        var parts = new List<(DiagSendStep P, string L, string Id)> { (DiagSendStep.Request, PosAppStrings.DiagStepRequest, "support_diag_self_step_request"), (DiagSendStep.Pos, PosAppStrings.DiagPartPos, "support_diag_self_step_pos") };
        if (_withBridge) parts.Add((DiagSendStep.Bridge, PosAppStrings.DiagPartBridge, "support_diag_self_step_bridge"));
        parts.Add((DiagSendStep.Finish, PosAppStrings.DiagStepComplete, "support_diag_self_step_complete"));
        foreach (var (step, label, id) in parts)
        {
            // The marks compare step values, so DiagSendStep must be ordered in send order for
            // done, current and pending to come out right.
            var mark = step < _step ? "✓" : step == _step ? "➜" : "○";
            // The current line names itself; the rest are plain or muted so the active work stands out.
            var line = step == _step ? Ux.Text($"{mark}  {label}…", "Garvora.Text.Body", bold: true)
                : step < _step ? Ux.Text($"{mark}  {label}", "Garvora.Text.Body")
                : Ux.Muted($"{mark}  {label}");
            line.Margin = new(0, 2, 0, 2);
            AutomationProperties.SetAutomationId(line, id);
            list.Children.Add(line);
        }
        var hint = Ux.Caption(PosAppStrings.DiagProgressHint);
        hint.Margin = new(0, 12, 0, 0);
        list.Children.Add(hint);
        _col.Children.Add(Ux.Group("support_diag_self_progress", list, PosAppStrings.DiagProgressTitle));

        // Only a disabled sending button: the sheet cannot be closed while the send runs.
        _bar.Children.Add(Ux.Button(PosAppStrings.DiagSending, "support_diag_self_send", () => { }, ButtonKind.Primary, enabled: false));
    }

    void RenderResult(DiagSelfReport r)
    {
        var list = new StackPanel();

        // Green for success, amber for a queued (unsent) result, red for a failure: the colour tracks the
        // status, and the title names it for anyone who cannot tell the colours apart.
        var title = Ux.SheetTitle(PosDiagTexts.Title(r.Status));
        // A resource reference rather than a fixed brush, so the colour follows the active theme.
        title.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
            r.Status == DiagSelfStatus.Success ? "Pos.SuccessText"
            : r.Status == DiagSelfStatus.Queued ? "Pos.WarningText"
            : "Pos.DangerText");
        title.SetResourceReference(System.Windows.Controls.TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        title.Margin = new(0, 0, 0, 8);
        AutomationProperties.SetAutomationId(title, "support_diag_self_result_title");
        list.Children.Add(title);

        // A failure gets its reason as a sentence.
        if (r.Status == DiagSelfStatus.Failure)
        {
            var sentence = Ux.Text(PosDiagTexts.FailureSentence(r), "Garvora.Text.Body");
            sentence.Margin = new(0, 0, 0, 8);
            AutomationProperties.SetAutomationId(sentence, "support_diag_self_error");
            list.Children.Add(sentence);
        }

        // A sent report carries its reference: the number to quote to support.
        if (r.Ref is { } reference)
        {
            list.Children.Add(Ux.Muted(PosAppStrings.DiagRefLabel));
            var refValue = new TextBlock { Text = reference, FontSize = 32, FontWeight = FontWeights.Bold, Margin = new(0, 2, 0, 4) };
            AutomationProperties.SetAutomationId(refValue, "support_diag_self_ref");
            list.Children.Add(refValue);
            var refHint = Ux.Text(PosAppStrings.DiagSelfSentHint, "Garvora.Text.Body");
            refHint.Margin = new(0, 0, 0, 8);
            list.Children.Add(refHint);
        }

        var part = Ux.Text(PosDiagTexts.PosLine(r), "Garvora.Text.Body");
        AutomationProperties.SetAutomationId(part, "support_diag_self_part_pos");
        list.Children.Add(part);
        var bridge = Ux.Text(PosDiagTexts.BridgeLine(r), "Garvora.Text.Body");
        AutomationProperties.SetAutomationId(bridge, "support_diag_self_part_bridge");
        list.Children.Add(bridge);

        var where = Ux.Caption(PosDiagTexts.Destination(r));
        where.Margin = new(0, 8, 0, 0);
        AutomationProperties.SetAutomationId(where, "support_diag_self_where");
        list.Children.Add(where);
        if (PosDiagTexts.Code(r) is { } code)
        {
            var t = Ux.Caption(code);
            AutomationProperties.SetAutomationId(t, "support_diag_self_code");
            list.Children.Add(t);
        }

        _col.Children.Add(Ux.Group("support_diag_self_result", list, PosDiagTexts.Title(r.Status)));

        if (r.Ref is { } copyRef)
            _bar.Children.Add(Ux.Button(PosAppStrings.DiagSelfCopy, "support_diag_self_copy", () =>
            {
                // The clipboard can be held by another process; the copy then does nothing, and
                // the reference stays on screen to read out.
                try { Clipboard.SetText(copyRef); } catch (System.Runtime.InteropServices.ExternalException) { }
            }));
        if (r.Status == DiagSelfStatus.Failure)
        {
            var close = Ux.Button(UiStrings.Close, "support_diag_self_close", Close);
            close.Margin = new(8, 0, 0, 0);
            _bar.Children.Add(close);
            // Retry sends again with the current description and steps through progress afresh.
            var retry = Ux.Button(PosAppStrings.DiagRetry, "support_diag_self_retry", Send, ButtonKind.Primary);
            retry.Margin = new(8, 0, 0, 0);
            _bar.Children.Add(retry);
        }
        else
        {
            var close = Ux.Button(UiStrings.Close, "support_diag_self_close", Close, ButtonKind.Primary);
            close.Margin = new(8, 0, 0, 0);
            _bar.Children.Add(close);
        }
    }

    async void Send()
    {
        // Guards against a double tap on Send or Retry starting a second send.
        if (_sending) return;
        _sending = true;
        // Clearing the old report is what makes Render show progress again on a retry.
        _report = null;
        _step = DiagSendStep.Request;
        // The bridge choice is fixed when the send starts, so the step list keeps the same lines
        // until the result arrives.
        _withBridge = _c.WillSendBridge;
        // The note is read on the UI thread before the await; retry reuses whatever the box holds
        // then, since the input is never rebuilt.
        var note = _note.Text;
        // Progress created here posts back to the UI thread. Reports that arrive after the send
        // ended, or that step backwards, are dropped so the marks never regress.
        var step = new Progress<DiagSendStep>(s => { if (!_sending || s < _step) return; _step = s; Render(); });
        Render();

        DiagSelfReport? r;
        try { r = await _c.SendSelfReportAsync(note, step); }
        catch (Exception) { r = null; }
        _sending = false;
        // A missing report is shown as a failure with the code "error", so the result pane always
        // has a status.
        _report = r ?? new DiagSelfReport { Status = DiagSelfStatus.Failure, FailureCode = "error", At = DateTimeOffset.Now };
        Render();
    }

    /// <summary>Enter does nothing here; the sheet's buttons act.</summary>
    public bool OnEnter() => false;

    /// <summary>Not while a send is in flight.</summary>
    public bool CanDismiss => !_sending;

    /// <summary>Opens the sheet over the shell; the role menu is the caller. The bridge's logs go too when a bridge is linked.</summary>
    public static void Open(PosShell shell) =>
        shell.Open(new SupportDiagSelfView(shell, shell.Session.Diag.Controller, shell.Session.Bridge.CurrentDeviceLink() is not null),
            "support-diag-self", SheetPlacement.Center, 520);
}
