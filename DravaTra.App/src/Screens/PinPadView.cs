/*
 * Shows a PIN entry sheet driven by the operator model's pad state. Attach subscribes to
 * Pad.Changed and, on the shell's dispatcher, opens, re-renders or closes a single view instance.
 * Typed keys, HID scans and on-screen keys all feed the model through Key, Digit, Backspace and
 * SubmitAsync, and every state change rebuilds the body from scratch in Render. Lock requests get
 * a sheet without header that cannot be dismissed and that offers sign-out; other requests get a
 * title, a context hint, the keypad, submit and cancel, plus a remote approval panel when
 * available.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.Scan;
using Garvora.Scan.Hid;
using UiStrings = DravaTra.App.Strings.PosAppStrings;

namespace DravaTra.App.Screens;

/// <summary>
/// O PIN-pad como <see cref="IPosSheet"/>. Abre sozinho quando muda o pedido do PIN-pad do modelo.
///
/// Recebe as teclas directamente (<see cref="UIElement.PreviewTextInput"/> /
/// <see cref="UIElement.PreviewKeyDown"/> enquanto tem o foco) e os scans de HID.
/// </summary>
public sealed class PinPadView : UserControl, IPosSheet, IHidDirectInput
{
    readonly PosOperatorModel _model;
    /// <summary>
    /// Emptied and refilled by Render on every pad state change, so no element here outlives one
    /// render.
    /// </summary>
    readonly StackPanel       _body = new()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
    };
    readonly PosShell _shell;
    /// <summary>
    /// Fixed at construction because the frame's title and header depend on it; Attach replaces the
    /// view when a request's lock-ness changes.
    /// </summary>
    readonly bool     _lock;
    /// <summary>
    /// Created lazily for approvals and reused across renders; DetachRemote releases it when the
    /// sheet is replaced or closed.
    /// </summary>
    RemoteApprovalPanel? _remote;
    public bool CanDismiss => !_lock;

    PosPcCommandTexts Lt => PosPcCommandTexts.ForLocale(_model.Locale);

    void DetachRemote() { _remote?.Detach(); _remote = null; }

    /// <summary>
    /// Private: views are only created by Attach, one at a time.
    /// </summary>
    PinPadView(PosShell shell, PosOperatorModel model, PinPadRequest request)
    {
        _model = model; _shell = shell; _lock = request is PinPadRequest.Lock;
        // Title and header visibility are chosen once here, not in Render.
        Content = PosSheet.Frame(_lock ? Lt.LockTitle : UiStrings.PosPinSwitchTitle, _body,
            close: model.Close, automationId: "pin-pad-sheet", showHeader: !_lock);
        Focusable = true;
        // Each character goes to the model; marking the event handled keeps the text from reaching
        // other controls.
        PreviewTextInput += (_, e) =>
        {
            foreach (char c in e.Text) model.Key(c);
            e.Handled = true;
        };
        PreviewKeyDown += (_, e) =>
        {
            // Return only submits with no modifiers and a non-empty value; otherwise the key is
            // left unhandled.
            if (e.Key == Key.Back) { model.Backspace(); e.Handled = true; }
            else if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None && model.Pad.Value.Value.Length > 0)
            { _ = model.SubmitAsync(); e.Handled = true; }
        };
        // Takes focus once loaded so the preview key events above reach this view.
        Loaded += (_, _) => Focus();
    }

    public static void Attach(PosShell shell, PosOperatorModel model)
    {
        // Captured by the handler below, so each Attach call tracks at most one open view.
        PinPadView? open = null;
        // Marshals every change onto the shell's dispatcher before touching any UI.
        model.Pad.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (st.Request == null)
            {
                // A null request closes the open view; the reference is cleared first so a later
                // request builds a new one.
                if (open != null) { var v = open; open = null; v.DetachRemote(); shell.Close(v); }
                return;
            }
            // Switching between a lock request and any other kind closes the current view, since
            // its frame cannot change after construction.
            if (open != null && open._lock != st.Request is PinPadRequest.Lock)
            { var v = open; open = null; v.DetachRemote(); shell.Close(v); }
            if (open == null)
            {
                open = new PinPadView(shell, model, st.Request);
                shell.Open(open, "pin-pad", SheetPlacement.Center, 420);
            }
            // Runs for every non-null state, including the first one after a view is opened.
            open.Render(st);
        });
    }

    public void OnClosed()
    {
        DetachRemote();
        // Only closes the model's request if one is still pending, so a close caused by a null
        // request is not repeated.
        if (_model.Pad.Value.Request != null) _model.Close();
    }
    /// <summary>
    /// Submits regardless of the current value and always reports the key as handled.
    /// </summary>
    public bool OnEnter() { _ = _model.SubmitAsync(); return true; }

    /// <summary>
    /// A scan is swallowed while busy; otherwise it replaces the typed value and submits at once.
    /// With three digits typed, three Backspace calls clear them before the scan's raw characters
    /// are keyed in.
    /// </summary>
    public bool OnHidScan(ScanEvent scan)
    {
        var state = _model.Pad.Value;
        if (state.Busy) return true;

        for (int i = state.Value.Length; i > 0; i--) _model.Backspace();
        foreach (char c in scan.Raw) _model.Key(c);
        _ = _model.SubmitAsync();
        return true;
    }

    // ---------- Render (coluna única marcada) ----------

    void Render(PinPadUiState st)
    {
        _body.Children.Clear();
        var req = st.Request;
        if (req == null) return;

        if (req is PinPadRequest.Lock lk)
        {
            // Bloqueado por + dica — agrupados no ecrã de bloqueio
            var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
            // LockedByLine may yield null, in which case no "locked by" line is shown.
            if (DravaTra.Taking.PosPcCommands.LockedByLine(Lt, lk.LockedBy) is { } by)
            {
                var byText = Ux.Text("🔐 " + by, "Pos.Text", null, false, true);
                byText.HorizontalAlignment = HorizontalAlignment.Center;
                stack.Children.Add(Ux.Group("pos-lock-by", byText, by));
            }
            var hint = Ux.Caption(Lt.LockHint);
            hint.TextWrapping = TextWrapping.Wrap; hint.TextAlignment = TextAlignment.Center;
            hint.Margin = new Thickness(0, 4, 0, 8);
            stack.Children.Add(hint);
            _body.Children.Add(Ux.Group("pos-lock-screen", stack, Lt.LockTitle));
        }
        else
        {
            // Header do sheet respeita operator switch vs approve.
            var header = Ux.Text(req is PinPadRequest.Switch ? UiStrings.PosPinSwitchTitle : UiStrings.PosPinApproveTitle,
                "Pos.Text.Title", null, false, true);
            header.HorizontalAlignment = HorizontalAlignment.Center; _body.Children.Add(header);
            var hintText = Ux.Caption(HintFor(req));
            hintText.TextAlignment = TextAlignment.Center; hintText.Margin = new Thickness(0, 4, 0, 12);
            _body.Children.Add(hintText);
        }

        // Dica de badge: o PIN pode também entrar por crachá lido no scanner.
        var badgeHint = Ux.Caption(UiStrings.ServiceBadgeHint);
        badgeHint.TextAlignment = TextAlignment.Center;
        // The negative top margin in the non-lock case pulls this hint up against the context hint
        // above it.
        badgeHint.Margin = req is PinPadRequest.Lock ? new Thickness(0, 0, 0, 12) : new Thickness(0, -8, 0, 12);
        _body.Children.Add(Ux.Group("pin-pad-badge-hint", badgeHint, UiStrings.ServiceBadgeHint));

        // Display. PIN e badge mascaram-se; um badge mostra sempre 8 pontos, sem revelar o comprimento.
        bool badge = StaffBadge.LooksLikeBadge(st.Value);
        // For example "1234" shows as "••••", while any value that looks like a badge shows eight
        // dots whatever its length.
        string shown = st.Value.Length == 0 ? UiStrings.PosPinInputPlaceholder : new string('•', badge ? 8 : st.Value.Length);
        var display = st.Value.Length == 0
            ? Ux.Text(shown, "Pos.Text.Title", null, false, false)   // placeholder — NÃO mascarar
            : MoneyUx.Amount(shown, "Total");
        if (st.Value.Length == 0)
            display.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextMuted");
        display.HorizontalAlignment = HorizontalAlignment.Center;
        // The group's accessible label is the placeholder, a single dot for a badge, or the digit
        // count, such as "4".
        var displayCell = Ux.Group("pin-pad-value", display, st.Value.Length == 0 ? UiStrings.PosPinInputPlaceholder : (badge ? "•" : $"{st.Value.Length}"));
        displayCell.HorizontalAlignment = HorizontalAlignment.Center;
        _body.Children.Add(displayCell);

        if (st.Error is { } err)
        {
            var errText = MoneyUx.ToneLine(err, BannerTone.Error, "Pos.Text.Caption");
            errText.HorizontalAlignment = HorizontalAlignment.Center;
            var errCell = Ux.Group("pin-pad-error", errText, err);
            errCell.HorizontalAlignment = HorizontalAlignment.Center;
            errCell.Margin = new Thickness(0, 6, 0, 0);
            _body.Children.Add(errCell);
        }

        // Keypad.
        var grid = new UniformGrid4();
        // Digits 1 to 9 fill the first three rows; each button's callback passes its own digit to
        // the model.
        foreach (char d in "123456789") { char digit = d; grid.Add(PadKey(digit.ToString(), enabled: !st.Busy, () => _model.Digit(digit))); }
        // Backspace is disabled while busy or when there is nothing to delete.
        grid.Add(PadKey("⌫", enabled: !st.Busy && st.Value.Length > 0, _model.Backspace));
        grid.Add(PadKey("0", enabled: !st.Busy, () => _model.Digit('0')));
        grid.Add(new Border());   // célula vazia: simetria de teclado de telefone
        grid.Panel.Margin = new Thickness(0, 12, 0, 12);
        _body.Children.Add(grid.Panel);

        // Submeter / cancelar — Critical no caminho feliz (confirmar acção sensível).
        var submit = Ux.Button(st.Busy ? "…" : UiStrings.PosPinSubmit, Ux.Id("pin-pad-submit"), () => _ = _model.SubmitAsync(), ButtonKind.Critical, enabled: PosOperatorModel.CanSubmit(st));
        _body.Children.Add(Ux.Wide(submit, 8));
        // Gestão de vendedores de dentro da troca de operador — só faz sentido na troca (não no lock).
        if (req is PinPadRequest.Switch)
            _body.Children.Add(Ux.Wide(Ux.Button(UiStrings.ServiceManageBtn, Ux.Id("pos-pin-pad-manage"), _model.OpenManage, ButtonKind.Normal, enabled: !st.Busy), 8));

        // The lock screen returns early, so it never shows remote approval or cancel.
        if (req is PinPadRequest.Lock)
        {
            // No primary/default — sign-out is not a routine session exit.
            var signOut = Ux.Button(Lt.LockSignOut, Ux.Id("pos-lock-signout"),
                () => { _model.ReleaseLockForSignOut(); _shell.Window.SignOutAsync(); },
                ButtonKind.Quiet, enabled: !st.Busy);
            // Not focusable, so keyboard focus stays on the view and typed PIN digits keep
            // arriving.
            signOut.Focusable = false;
            _body.Children.Add(Ux.Wide(signOut, 0));
            var helper = Ux.Caption(Lt.LockSignOutHint);
            helper.TextAlignment = TextAlignment.Center; helper.TextWrapping = TextWrapping.Wrap; helper.Margin = new Thickness(0,6,0,0);
            _body.Children.Add(helper);
            return;
        }

        // The same panel instance is reused on later renders through the null-coalescing
        // assignment.
        if (req is PinPadRequest.Approve && _model.Remote.Ready)
            _body.Children.Add(_remote ??= new(_model.Remote, _model.RemoteTexts));

        // Cancel closes the request in the model, which then closes the sheet through Attach.
        _body.Children.Add(Ux.Wide(Ux.Button(UiStrings.PosCancel, null, _model.Close,
            ButtonKind.Quiet, !st.Busy), 0));
    }

    // Pedido → caption de contexto. Approve diz o que autoriza (detail do pedido).
    static string HintFor(PinPadRequest request) => request switch
    {
        PinPadRequest.ItemEdit itemEdit => UiStrings.ServiceItemEditPinHint(itemEdit.ItemName),
        PinPadRequest.MenuPeriod => UiStrings.ServiceMenuPeriodPinHint,
        PinPadRequest.BarcodeBind => UiStrings.BarcodeBindPinHint,
        PinPadRequest.Approve approve => PosPinApproveHint(approve).Trim(),
        _ => UiStrings.PosPinSwitchHint,
    };

    /// <summary>
    /// A missing Detail becomes an empty string; any kind not listed falls through to the
    /// stored-value debt hint.
    /// </summary>
    static string PosPinApproveHint(PinPadRequest.Approve request) => request.Kind switch
    {
        ApprovalKind.Discount => UiStrings.PosPinApproveHintDiscount(request.Detail ?? ""),
        ApprovalKind.VoidSale => UiStrings.PosPinApproveHintVoid,
        ApprovalKind.Refund => UiStrings.PosPinApproveHintRefund(request.Detail ?? ""),
        // <see cref="ApprovalKind.Register"/>: não há valor nem venda — é só "abrir/fechar/contar".
        ApprovalKind.Register => UiStrings.PosRegisterPinHint,
        // O detail já vem pronto a mostrar.
        ApprovalKind.SupervisorOperation => request.Detail ?? "",
        _ => UiStrings.StoredValuePinApproveHintDebt(request.Detail ?? ""),
    };

    /// <summary>
    /// The automation id is built from the label, for example "pin-key-7".
    /// </summary>
    static Button PadKey(string label, bool enabled, Action onClick) =>
        MoneyUx.Key(label, Ux.Id("pin-key-" + label), onClick, enabled);

    /// <summary>
    /// Wraps a three-column UniformGrid that fills row by row, so the twelve cells added in Render
    /// form four rows.
    /// </summary>
    sealed class UniformGrid4
    {
        public void Add(UIElement el) => Panel.Children.Add(el);
        public UniformGrid Panel { get; } = new() { Columns = 3 };
    }
}
