/*
 * Runs fiscal register operations (status refresh, X report, open shift, cash in/out, Z report,
 * cancelling an open receipt, terminal settlement) through PosFiscalOpsModel and redraws the sheet
 * from the model's state. The view subscribes to state changes on load and unsubscribes on unload,
 * and each change queues Render on the dispatcher. Render clears the body and the Enter action,
 * then builds either the main page or the cash form depending on _page. Go switches pages, clears
 * the cash error and dismisses the model's last result before redrawing. OnEnter runs the action
 * the latest render chose, and OnBack steps from the cash form back to the main page.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money;
using Garvora.UI;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// The individual KKT surface in the Center work lens: hardware status,
/// X-report, (operator-facing) cash in/out and terminal settlement, and the Z
/// tail behind a deliberately separated Danger group. Thin WPF over
/// <see cref="PosFiscalOpsModel"/>; public surface: OnBack, OnEnter.
/// </summary>
public sealed class FiscalOpsView : UserControl, IPosSheet
{
    /// <summary>
    /// Main holds status and the operation buttons; Cash is the amount and text form for one drawer
    /// movement, reached from the Cash in or Cash out button.
    /// </summary>
    private enum Page { Main, Cash }

    private readonly PosShell _shell;
    private readonly PosFiscalOpsModel _model;
    private readonly StackPanel _body = new();
    private readonly TextBox _amount;
    private readonly TextBox _cashText;
    private Page _page;
    /// <summary>
    /// Sign of the drawer movement: 1 for cash in, -1 for cash out, set by the main page buttons
    /// just before Go(Page.Cash) and passed to CashAsync.
    /// </summary>
    private int _cashSign = 1;
    /// <summary>
    /// Validation message for the cash form; set by Submit on a bad amount and cleared by Go and by
    /// a valid submit.
    /// </summary>
    private string? _cashError;
    /// <summary>
    /// Reset to null on every Render; only CashPage sets it, so Enter on the main page returns
    /// false.
    /// </summary>
    private Action? _primary;

    public FiscalOpsView(PosShell shell)
    {
        _shell = shell;
        _model = new PosFiscalOpsModel(shell.Session, shell.Models.Operator, ConfirmAsync);
        // Both text boxes are built once and reused across renders, so typed text survives the
        // redraws caused by state changes.
        _amount = MoneyUx.AmountField(Ux.Input(Ux.Id("fiscal-ops-cash-amount"), P("cashAmountLabel"), "", decimalInput: true));
        _cashText = Ux.Input(Ux.Id("fiscal-ops-cash-text"), PosFiscalGuide.Label("cashTextLabel", shell.Session.Locale), "", maxLength: 30);
        Content = PosSheet.Frame(T.Title, _body, () => shell.Close(this), "fiscal-ops-sheet");

        // The first render and an unawaited status refresh start only once the view is loaded,
        // after subscribing so the refresh result is not missed.
        Loaded += (_, _) => { _model.State.Changed += OnState; Render(); _ = _model.RefreshStatusAsync(); };
        Unloaded += (_, _) => _model.State.Changed -= OnState;
    }

    private string Lang => _shell.Session.Locale;
    private string P(string key) => PosFiscalGuide.Panel(key, Lang);
    private PosFiscalOpsTexts T => PosFiscalOpsTexts.For(Lang);

    // ── Confirmations (localized Danger dialogs) ──
    private Task<bool> ConfirmAsync(string title, string message, string ok)
        => GarvoraDialogs.ConfirmIrreversibleAsync(this, title, message, ok, "fiscal-ops-confirm");

    /// <summary>
    /// The argument is ignored because Render rereads State.Value itself.
    /// </summary>
    private void OnState(FiscalOpsUiState _) => Dispatcher.BeginInvoke(new Action(Render));

    public bool OnBack()
    {
        // On the main page Back is not consumed, so the caller handles it.
        if (_page == Page.Main) return false;
        Go(Page.Main); return true;
    }

    public bool OnEnter() { if (_primary is null) return false; _primary(); return true; }

    private void Go(Page page)
    {
        _page = page;
        _cashError = null;
        // The inputs are cleared only when entering the cash form, so each movement starts empty.
        if (page == Page.Cash) { _amount.Text = ""; _cashText.Text = ""; }
        // Without this, the previous operation's result line would carry over onto the newly shown
        // page.
        _model.DismissResult();
        Render();
    }

    private void Add(UIElement el) => _body.Children.Add(el);

    // ── Rendering ──
    private void Render()
    {
        var st = _model.State.Value;
        _body.Children.Clear();
        _primary = null;
        if (_page == Page.Cash) { CashPage(st); return; }
        MainPage(st);
    }

    private void ResultLine(FiscalOpsUiState st)
    {
        var line = st.Result;
        if (line is null) return;
        // Any tone other than Ok or Warning is shown as an error.
        var tone = line.Tone switch
        {
            FiscalOpTone.Ok => BannerTone.Success,
            FiscalOpTone.Warning => BannerTone.Warning,
            _ => BannerTone.Error,
        };
        // Failure guidance: the cause and the numbered next steps under the result line.
        var box = new StackPanel();
        box.Children.Add(MoneyUx.ToneLine(line.Text, tone, "Pos.Text.Body"));
        var guide = line.Guide;
        if (guide is not null)
        {
            box.Children.Add(Ux.Caption(guide.Cause));
            if (guide.AtRegister)
                box.Children.Add(MoneyUx.ToneLine("⚠️ " + PosFiscalGuide.Label("atRegister", Lang), BannerTone.Warning, "Pos.Text.Caption"));
            var n = 0;
            // Steps are numbered from 1; two steps render as "1. …" and "2. …".
            foreach (var s in guide.Steps) box.Children.Add(Ux.Caption($"{++n}. {s}"));
        }
        box.Margin = new Thickness(0, 4, 0, 8);
        Add(Ux.Group("fiscal-ops-result", box, line.Text));
    }

    private void MainPage(FiscalOpsUiState st)
    {
        if (st.LocationName is { } loc) Add(Ux.Caption(loc));

        // ── Hardware status ──
        Add(Ux.Section(T.KktGroup));
        var statusBox = new StackPanel { Margin = new Thickness(0, 4, 0, 8) };
        // Loading wins over a known status, and StatusError shows only when neither loading nor a
        // status is present.
        if (st.StatusLoading)
        {
            statusBox.Children.Add(Ux.Muted(P("statusLoading")));
        }
        else if (st.Status is { } status)
        {
            statusBox.Children.Add(Ux.Text($"{P("statusShift")}: {status.Shift}"));
            statusBox.Children.Add(Ux.Caption($"{P("statusLastZ")}: {status.LastZ ?? P("lastZNone")}"));
            if (status.ReceiptOpen)
                statusBox.Children.Add(MoneyUx.ToneLine(P("receiptOpen"), BannerTone.Warning, "Pos.Text.Caption"));
        }
        else if (st.StatusError is { } serr)
        {
            statusBox.Children.Add(MoneyUx.ToneLine(serr, BannerTone.Warning, "Pos.Text.Caption"));
        }
        // Refresh is disabled only while status loads, not while another operation is busy.
        statusBox.Children.Add(Ux.Button(P("refresh"), Ux.Id("fiscal-ops-refresh"),
            () => _ = _model.RefreshStatusAsync(), ButtonKind.Quiet, !st.StatusLoading));
        Add(Ux.Group("fiscal-ops-status", statusBox, P("statusShift")));
        ResultLine(st);

        // While any operation runs, every operation button below is disabled.
        var idle = !st.Busy;

        // ── Reports (calm, no state change) ──
        Add(Ux.Caption(P("groupReports")));
        Add(Ux.Wide<Button>(Ux.Button(P("xReport"), Ux.Id("fiscal-ops-x"),
            () => _ = _model.XReportAsync(), ButtonKind.Normal, idle), 8));
        Add(Ux.Wide<Button>(Ux.Button(T.OpenShift, Ux.Id("fiscal-ops-open-shift"),
            () => _ = _model.OpenShiftAsync(), ButtonKind.Normal, idle), 8));

        // ── Cash-drawer movements ──
        Add(Ux.Wide<Button>(Ux.Button(P("cashIn"), Ux.Id("fiscal-ops-cash-in"),
            () => { _cashSign = 1; Go(Page.Cash); }, ButtonKind.Normal, idle), 8));
        Add(Ux.Wide<Button>(Ux.Button(P("cashOut"), Ux.Id("fiscal-ops-cash-out"),
            () => { _cashSign = -1; Go(Page.Cash); }, ButtonKind.Normal, idle), 8));

        // ── Operator-facing Z: its Danger tone and confirm dialog gate the
        // fiscal decision. ──
        Add(Ux.Caption(P("groupClose")));
        Add(Ux.Muted(P("closeHint")));
        Add(Ux.Wide<Button>(Ux.Button(P("zReport"), Ux.Id("fiscal-ops-z"),
            () => _ = _model.ZReportAsync(), ButtonKind.Danger, idle), 8));

        // ── F11.7: close an open receipt. Shown when the LIVE driver reports an
        // open receipt, or the last op left a "Cancel the receipt" guide. ──
        if ((st.Status?.ReceiptOpen ?? false)
            || st.Result?.Guide?.Code == "receipt_open")
            Add(Ux.Wide<Button>(Ux.Button(P("cancelReceipt"), Ux.Id("fiscal-ops-cancel-receipt"),
                () => _ = _model.CancelReceiptAsync(), ButtonKind.Danger, idle), 8));

        // ── Terminal ──
        Add(Ux.Section(T.TerminalGroup));
        Add(Ux.Wide<Button>(Ux.Button(P("terminalSettle"), Ux.Id("fiscal-ops-terminal-settle"),
            () => _ = _model.SettleAsync(), ButtonKind.Normal, idle), 8));
        if (st.Busy) Add(Ux.Muted(PosFiscalGuide.Label("working", Lang)));
    }

    private void CashPage(FiscalOpsUiState st)
    {
        void Submit()
        {
            // A parse failure or an amount of zero or less sets the error and redraws without
            // calling the model.
            if (CashShiftMath.ParseMovementAmount(_amount.Text) is not { } a || a <= 0)
            {
                _cashError = P("cashInvalid"); Render(); return;
            }
            _cashError = null;
            // Converts to hundredths, rounding halves away from zero; an amount of 12.5 becomes
            // 1250.
            var minor = (long)Math.Round(a * 100, MidpointRounding.AwayFromZero);
            // The continuation runs whatever the outcome and goes back to the main page only if
            // the result is Ok and the form is still open; otherwise the result line stays on the
            // form.
            _ = _model.CashAsync(_cashSign, minor, _cashText.Text)
                .ContinueWith(_ => Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_model.State.Value.Result?.Tone == FiscalOpTone.Ok && _page == Page.Cash)
                    { _page = Page.Main; Render(); }
                })), TaskScheduler.Default);
        }

        var plus = _cashSign > 0;
        Add(Ux.SheetTitle(P(plus ? "cashInTitle" : "cashOutTitle")));
        Add(Ux.Muted(P(plus ? "cashInHint" : "cashOutHint")));
        var loc = st.LocationId;
        // With no location id the currency placeholder is filled with an empty string.
        var currency = loc is not null ? _shell.Session.CurrencyOf(loc) : "";
        Add(Ux.Labeled(PosFiscalGuide.Fill(P("cashAmountLabel"), ("currency", currency)), Detach(_amount)));
        Add(Ux.Labeled(PosFiscalGuide.Label("cashTextLabel", Lang), Detach(_cashText)));
        if (_cashError is not null) Add(MoneyUx.ToneLine(_cashError, BannerTone.Error, "Pos.Text.Caption"));
        ResultLine(st);

        var submit = Ux.Button(P(plus ? "cashInSubmit" : "cashOutSubmit"), Ux.Id("fiscal-ops-cash-submit"), Submit, ButtonKind.Primary, !st.Busy);
        Add(Ux.Wide<Button>(submit, 8));
        // Enter submits only when the button is enabled, that is, when no operation is busy.
        _primary = submit.IsEnabled ? Submit : null;
        // Cancel stays enabled even while busy, so the user can always leave the form.
        Add(Ux.Wide<Button>(Ux.Button(P("cancel"), Ux.Id("fiscal-ops-back"),
            () => Go(Page.Main), ButtonKind.Quiet, true), 0));
    }

    private static UIElement Detach(FrameworkElement el)
    {
        // A WPF element may have only one parent, and each render wraps the reused text boxes in a
        // new Labeled container, so they are first removed from whichever panel, decorator or
        // content control holds them; any other parent is left as is.
        if (el.Parent is Panel panel) panel.Children.Remove(el);
        else if (el.Parent is Decorator dec) dec.Child = null;
        else if (el.Parent is ContentControl cc) cc.Content = null;
        return el;
    }
}
