using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// F11-4 — the screen for a failed fiscal sale ("Why? → What to do?"). Thin WPF
/// over <see cref="PosFiscalErrorModel"/>. Renders the cause/steps from
/// <see cref="PosFiscalErrorModel.State"/>; the footer morphs by step; "Lihat
/// Rincian Error" / "Salin detail" expose the real driver error for an admin.
///
/// Public surface: <see cref="Show"/>, <see cref="OnEnter"/>,
/// <see cref="CanDismiss"/>, and the <c>IPosSheet</c> it hands to the Sheet layer
/// (open in the Center lens). Pure UI, no fiscal logic.
/// </summary>
public sealed class FiscalErrorView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosFiscalErrorModel _model;
    private readonly StackPanel _body = new();
    private readonly StackPanel _footer = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
    private Action? _primary;

    public FiscalErrorView(PosShell shell, FiscalSaleRecord record, string rawError, string context)
    {
        _shell = shell;
        _model = new PosFiscalErrorModel(shell.Session, record, rawError, context,
            (t, m, ok) => GarvoraDialogs.ConfirmIrreversibleAsync(this, t, m, ok, "pos-fiscal-error-z-confirm"),
            (t, m, ok) => GarvoraDialogs.ConfirmIrreversibleAsync(this, t, m, ok, "pos-fiscal-error-cancel-confirm"));

        Render();
        // The title is read once here. Render rebuilds only the body and footer, so a later guide
        // title never reaches the frame.
        Content = PosSheet.Frame(_model.State.Value.Guide.Title, _body, () => shell.Close(this), "pos-fiscal-error-modal", _footer, "pos-fiscal-error-close");
        // Subscribing on Loaded and unsubscribing on Unloaded keeps the model from driving a view
        // that has left the tree. The constructor's Render covers the state as it was at
        // construction.
        Loaded += (_, _) => _model.State.Changed += OnState;
        Unloaded += (_, _) => _model.State.Changed -= OnState;
    }

    /// <summary>Open for a failed sale. <paramref name="orderId"/> = the sold order;
    /// null/unknown → latest record (Q5). <paramref name="rawError"/> = the driver/
    /// engine reason, shown admin-only; <paramref name="context"/> = e.g. a
    /// "penjualan parsial" note.</summary>
    public static void Show(PosShell shell, string? orderId, string rawError, string context)
    {
        // Lookup by the sold order id (Q5); default / unknown → latest.
        var record = orderId is { Length: > 0 } ? shell.Session.FiscalSales.Find(orderId) : shell.Session.FiscalSales.Latest;
        shell.Open(new FiscalErrorView(shell, record, rawError, context), "fiscal-error", SheetPlacement.Center, 560);
    }

    /// <summary>
    /// Returns false when no primary action is armed, so Enter is left to the caller.
    /// </summary>
    public bool OnEnter() { if (_primary is null) return false; _primary(); return true; }

    /// <summary>
    /// The sheet cannot be dismissed while any operation runs. The footer Close button is disabled
    /// by the same condition.
    /// </summary>
    public bool CanDismiss => _model.State.Value.Busy == FiscalErrorBusy.None;

    private string Lang => _shell.Session.Locale;

    /// <summary>
    /// State changes are marshalled through the dispatcher so Render and Close touch controls on
    /// the UI thread, whichever thread raised Changed.
    /// </summary>
    private void OnState(FiscalErrorUiState st) => Dispatcher.BeginInvoke(new Action(() =>
    {
        if (st.Done)
        {
            var t = _shell.Session.Controller.Texts;
            // The receipt number is appended only when present, e.g. Printed "17" gives
            // FiscalPrinted + " #17". An empty value leaves the flash text alone.
            _shell.Session.ShowFlash(t.FiscalPrinted + (string.IsNullOrEmpty(st.Printed) ? "" : " #" + st.Printed));
            _shell.Close(this);
        }
        else Render();
    }));

    private void Add(UIElement el) => _body.Children.Add(el);

    // ── 4.11 stepwise UI ──
    private void Render()
    {
        var st = _model.State.Value;
        var g = st.Guide;
        _body.Children.Clear();
        _footer.Children.Clear();
        // Clearing the Enter action on every render means a stale action never fires. Only idle
        // branches below arm it again.
        _primary = null;

        if (_model.Context is { } context) Add(Ux.Caption(context));

        // The sale is untouched — stated first, calm.
        Add(Ux.Group("pos-fiscal-error-safe", MoneyUx.ToneLine(_model.L("saleIsSafe"), BannerTone.Success, "Pos.Text.Body", bold: false), _model.L("saleIsSafe")));

        // F11-5 — the Z half already succeeded: say so in the same calm success
        // tone, then the engine-specific clause (auto-issued vs manual/unknown).
        if (st.ZTaken)
        {
            var retrying = st.Busy == FiscalErrorBusy.Retry;
            // While retrying, the "retrying" clause shows. When retry is offered but idle, nothing
            // is added, since the Retry button says it. Without retry, the "no retry" clause
            // shows.
            var clause = retrying ? _model.L("zDoneRetrying") : _model.ShowRetry ? "" : _model.L("zDoneNoRetry");
            // The separating space is added only when a clause exists, so the line never ends with
            // a stray blank.
            var line = "✅ " + _model.ZDoneText() + (clause.Length > 0 ? " " + clause : "");
            Add(Ux.Group("pos-fiscal-error-zdone", MoneyUx.ToneLine(line, BannerTone.Success, "Pos.Text.Body", bold: true), line));
        }
        // F11-5 — the Z half failed/unknown: a bank-style status line + action.
        if (st.ZIssue is { } zIssue)
        {
            var unknown = zIssue == ZRetryStage.ZUnknown;
            var zline = _model.L(unknown ? "zUnknown" : "zFailed");
            Add(Ux.Group(unknown ? "pos-fiscal-error-zunknown" : "pos-fiscal-error-zfailed",
                MoneyUx.ToneLine(zline, unknown ? BannerTone.Warning : BannerTone.Error, "Pos.Text.Body", bold: false), zline));
        }

        // F11.11 — the previous-sale Batal settlement failed: the safe fallback
        // (Z). The sale-failure cause below stays the subject; this states the
        // side job that could not be confirmed.
        if (st.CancelFailed)
            Add(MoneyUx.ToneLine(_model.L("cancelFailed"), BannerTone.Error, "Pos.Text.Body"));

        if (st.OpenShiftFailed) // Q7 override: explain the shift problem above the sale cause
            Add(MoneyUx.ToneLine(Session.PosFiscalOpsTexts.For(Lang).OpenShiftFailed + ". " + _model.L("whatToDo"), BannerTone.Error, "Pos.Text.Body"));

        Add(Ux.Section(_model.L("whatHappened")));
        Add(Ux.Text(g.Cause, "Garvora.Text.Body"));

        Add(Ux.Section(_model.L("whatToDo")));
        if (g.AtRegister)
            Add(MoneyUx.ToneLine("⚠️ " + _model.L("atRegister"), BannerTone.Warning, "Pos.Text.Body"));
        var stepsBox = new StackPanel();
        var n = 0;
        // Steps are numbered from 1 in guide order.
        foreach (var s in g.Steps) stepsBox.Children.Add(Ux.Text($"{++n}. {s}"));
        Add(Ux.Group("pos-fiscal-error-steps", stepsBox, _model.L("whatToDo")));

        // The details expander is only built when there is raw driver text to show.
        if (g.Raw.Length > 0)
        {
            // M.13 — "Lihat Rincian Error" collapsed by default; copy inside.
            var raw = Ux.Caption(g.Raw);
            raw.TextWrapping = TextWrapping.Wrap;
            var copy = Ux.Button(PosAppStrings.WinBridgeCopy, "pos-fiscal-error-details-copy",
                () => { try { Clipboard.SetText(g.Raw); } catch (System.Runtime.InteropServices.ExternalException) { } }, ButtonKind.Quiet);
            copy.HorizontalAlignment = HorizontalAlignment.Left;
            copy.Margin = new Thickness(0, 6, 0, 0);
            var details = new Expander
            {
                Header = _model.L("details"), IsExpanded = false, Margin = new Thickness(0, 8, 0, 0),
                Content = new StackPanel { Children = { raw, copy } },
            };
            System.Windows.Automation.AutomationProperties.SetAutomationId(details, "pos-fiscal-error-details");
            Add(details);
        }

        var idle = st.Busy == FiscalErrorBusy.None;
        var busyText = _model.L("working");
        Foot(Ux.Button(_model.L("close"), Ux.Id("pos-fiscal-error-dismiss"), () => _shell.Close(this), ButtonKind.Quiet, idle));

        if (_model.ShowZ)
        {
            // The label switches to the working text only while the Z operation itself is the busy
            // one.
            var zb = Ux.Button(st.Busy == FiscalErrorBusy.Z ? busyText : _model.L("zReport"), Ux.Id("pos-fiscal-error-zreport"),
                () => _ = _model.ZAsync(), ButtonKind.Normal, idle);
            Foot(zb);
        }
        if (_model.ShowRetry)
        {
            // Q1: the suggested next action is primary and Return-activated —
            // retry for the driver-failure set (effectively receipt-closed),
            // but never stolen from the Z / Cancel+Z primaries.
            var retryIsPrimary = !_model.ShowZThenRetry && !_model.ShowCancelThenRetry && !_model.ShowOpenShiftThenRetry;
            // 3.2 — while the retry runs, the primary Retry shows the working
            // text instead of reading as a second attempt.
            var retryLabel = st.Busy == FiscalErrorBusy.Retry && retryIsPrimary ? busyText : _model.L("retry");
            var rb = Ux.Button(retryLabel, Ux.Id("pos-fiscal-error-retry"),
                () => _ = _model.RetryAsync(), retryIsPrimary ? ButtonKind.Primary : ButtonKind.Normal, idle);
            Foot(rb);
            // Enter is armed only when idle, matching the disabled button, so Enter cannot start a
            // second run.
            if (retryIsPrimary && idle) _primary = () => _ = _model.RetryAsync();
        }
        if (_model.ShowZThenRetry)
        {
            // T2.3 — primary atomic Z-then-Retry; busy shows "Memproses…", not a second Retry.
            var ztr = Ux.Button(idle ? _model.L("zAndRetry") : busyText, Ux.Id("pos-fiscal-error-z-retry"),
                () => _ = _model.ZAsync(), ButtonKind.Primary, idle);
            Foot(ztr);
            if (idle) _primary = () => _ = _model.ZAsync();
        }
        if (_model.ShowCancelThenRetry)
        {
            // F11.11 — an open previous verification: Cancel the receipt then
            // retry. The containment line above already states this sale is
            // safe, so the primary may carry the action here.
            var ctr = Ux.Button(idle ? _model.L("cancelAndRetry") : busyText, Ux.Id("pos-fiscal-error-cancel-retry"),
                () => _ = _model.CancelThenRetryAsync(), ButtonKind.Primary, idle);
            Foot(ctr);
            if (idle) _primary = () => _ = _model.CancelThenRetryAsync();
        }
        if (_model.ShowOpenShiftThenRetry)
        {
            // Q7 — no open fiscal shift: open-shift-then-retry.
            var ost = Ux.Button(idle ? _model.OpenShiftThenRetryLabel : busyText, "pos-fiscal-error-open-shift-retry",
                () => _ = _model.OpenShiftThenRetryAsync(), ButtonKind.Primary, idle);
            Foot(ost);
            if (idle) _primary = () => _ = _model.OpenShiftThenRetryAsync();
        }
    }

    private void Foot(Button b)
    {
        b.Margin = new Thickness(8, 0, 0, 0);
        _footer.Children.Add(b);
    }
}
