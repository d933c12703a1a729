/*
 * Shows a modal digit pad driven by the operator model's Pad state. Attach subscribes to each
 * state change and handles it on the shell dispatcher: it creates one view when a request appears,
 * re-renders that view on every later change, and closes it when the request becomes null. Input
 * flows one way. Pad buttons, typed characters and Backspace all call into the model, and the view
 * only redraws from the state the model publishes, so the sheet never holds the entered value
 * itself. Enter and the submit button both start SubmitAsync without awaiting it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>Numeric PIN sheet for approvals (discount, void, refund, register, …)
/// and the staff switch. Digit-only, on a tap-friendly 3×4 pad; a value that looks
/// like a badge is masked with a fixed number of dots. One sheet:
/// <see cref="Attach"/> shows/hides it with the session's request.</summary>
public sealed class PinPadView : UserControl, IPosSheet
{
    private readonly PosOperatorModel _model;
    /// <summary>
    /// Rebuilt from scratch on every Render; it is passed to the sheet frame once, in the
    /// constructor.
    /// </summary>
    private readonly StackPanel _body = new() { HorizontalAlignment = HorizontalAlignment.Stretch };

    private PinPadView(PosShell shell, PosOperatorModel model)
    {
        _model = model;
        Content = PosSheet.Frame(PosAppStrings.PosPinSwitchTitle, _body, model.Close, "pin-pad-sheet");
        // The pad's focus belongs to the sheet: typing anywhere on it reaches
        // the model.
        Focusable = true;
        // Every typed character goes to model.Key unfiltered and is marked handled, so whatever
        // filtering applies happens in the model.
        PreviewTextInput += (_, e) =>
        {
            foreach (var ch in e.Text) model.Key(ch);
            e.Handled = true;
        };
        // Backspace produces no text input, so it is caught separately as a key; every other key
        // passes through unhandled.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Back)
            {
                model.Backspace();
                e.Handled = true;
            }
        };
        Loaded += (_, _) => Focus();
    }

    public static void Attach(PosShell shell, PosOperatorModel model)
    {
        // The handler closure captures open, so each Attach call keeps its own single sheet across
        // state changes.
        PinPadView? open = null;
        model.Pad.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (st.Request is null)
            {
                if (open is not null)
                {
                    // open is cleared before shell.Close, so a change raised during closing sees
                    // no open sheet and does not close it twice.
                    var sheet = open;
                    open = null;
                    shell.Close(sheet);
                }
                return;
            }
            if (open is null)
            {
                // A view is created only when none is open; later changes with a non-null request
                // re-render that same view.
                open = new PinPadView(shell, model);
                shell.Open(open, "pin-pad", SheetPlacement.Center, 420);
            }
            open.Render(st);
        });
    }

    /// <summary>
    /// If the shell closes the sheet while a request is still pending, the model is told to close
    /// so the two stay in step. When Attach closed the sheet, the request is already null and Close
    /// is skipped.
    /// </summary>
    public void OnClosed() { if (_model.Pad.Value.Request is not null) _model.Close(); }

    public bool OnEnter()
    {
        _ = _model.SubmitAsync();
        return true;
    }

    private void Render(PinPadUiState st)
    {
        // Each render rebuilds the whole body, so no control from an earlier state survives.
        _body.Children.Clear();
        var request = st.Request;
        if (request is null) return;
        var title = Ux.Text(request is PinPadRequest.Switch
            ? PosAppStrings.PosPinSwitchTitle
            : PosAppStrings.PosPinApproveTitle, "Garvora.Text.Title", bold: true, wrap: true);
        title.HorizontalAlignment = HorizontalAlignment.Center;
        _body.Children.Add(title);
        var hint = Ux.Caption(HintFor(request));
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new Thickness(0, 4, 0, 12);
        _body.Children.Add(hint);
        var badgeHint = Ux.Caption(PosAppStrings.ServiceBadgeHint);
        badgeHint.TextAlignment = TextAlignment.Center;
        badgeHint.Margin = new Thickness(0, -8, 0, 12);
        _body.Children.Add(Ux.Group("pin-pad-badge-hint", badgeHint, PosAppStrings.ServiceBadgeHint));
        // A badge-like value always shows 8 dots, hiding its length; otherwise there is one dot
        // per digit, so a 4-digit PIN shows four.
        var isBadge = StaffBadge.LooksLikeBadge(st.Value);
        var valueText = st.Value.Length == 0
            ? PosAppStrings.PosPinInputPlaceholder
            : new string('•', isBadge ? 8 : st.Value.Length);
        var value = Ux.Text(valueText, "Garvora.Text.Headline", wrap: true);
        value.HorizontalAlignment = HorizontalAlignment.Center;
        // The group's text mirrors the display: the placeholder when empty, one dot for a badge,
        // or the digit count (for example "4") for a PIN.
        var valueGroup = Ux.Group("pin-pad-value", value, st.Value.Length == 0
            ? PosAppStrings.PosPinInputPlaceholder
            : isBadge ? "•" : $"{st.Value.Length}");
        valueGroup.HorizontalAlignment = HorizontalAlignment.Center;
        _body.Children.Add(valueGroup);
        if (st.Error is { } error)
        {
            var errorText = Ux.Text(error, "Garvora.Text.Caption",
                foreground: Ux.Rgb(0xB9_1C_1C), wrap: true);
            errorText.HorizontalAlignment = HorizontalAlignment.Center;
            var errorGroup = Ux.Group("pin-pad-error", errorText, error);
            errorGroup.HorizontalAlignment = HorizontalAlignment.Center;
            errorGroup.Margin = new Thickness(0, 6, 0, 0);
            _body.Children.Add(errorGroup);
        }

        // The nine digits fill three rows of the 3-column grid; the bottom row then takes
        // backspace, 0, and an empty Border that keeps the last cell blank.
        var pad = new UniformGrid4();
        foreach (var digit in "123456789")
            pad.Add(PadKey(digit.ToString(), !st.Busy, () => _model.Digit(digit)));
        // Bottom row: backspace, 0, blank.
        pad.Add(PadKey("⌫", enabled: !st.Busy && st.Value.Length > 0, () => _model.Backspace()));
        pad.Add(PadKey("0", !st.Busy, () => _model.Digit('0')));
        pad.Add(new Border());
        pad.Panel.Margin = new Thickness(0, 12, 0, 12);
        _body.Children.Add(pad.Panel);

        // Whether submit is enabled is decided by PosOperatorModel.CanSubmit; while busy, the
        // label becomes an ellipsis.
        _body.Children.Add(Ux.Wide(Ux.Button(
            st.Busy ? "…" : PosAppStrings.PosPinSubmit,
            Ux.Id("pin-pad-submit"), () => _ = _model.SubmitAsync(),
            ButtonKind.Primary, PosOperatorModel.CanSubmit(st)), 8));
        if (request is PinPadRequest.Switch)
            _body.Children.Add(Ux.Wide(Ux.Button(PosAppStrings.ServiceManageBtn,
                Ux.Id("pos-pin-pad-manage"), _model.OpenManage, ButtonKind.Normal, !st.Busy), 8));
        _body.Children.Add(Ux.Wide(Ux.Button(PosAppStrings.PosCancel, null,
            _model.Close, ButtonKind.Normal, !st.Busy), 0));
    }

    /// <summary>
    /// Approve kinds not listed fall to the debt hint, and any other request type falls to the
    /// switch hint; a null Detail becomes an empty string before formatting.
    /// </summary>
    private static string HintFor(PinPadRequest request) => request switch
    {
        PinPadRequest.ItemEdit edit => PosAppStrings.ServiceItemEditPinHint(edit.ItemName),
        PinPadRequest.MenuPeriod => PosAppStrings.ServiceMenuPeriodPinHint,
        PinPadRequest.BarcodeBind => PosAppStrings.BarcodeBindPinHint,
        PinPadRequest.Approve approve => (approve.Kind switch
        {
            ApprovalKind.Discount => PosAppStrings.PosPinApproveHintDiscount(approve.Detail ?? ""),
            ApprovalKind.Void => PosAppStrings.PosPinApproveHintVoid,
            ApprovalKind.Refund => PosAppStrings.PosPinApproveHintRefund(approve.Detail ?? ""),
            ApprovalKind.Register => PosAppStrings.PosRegisterPinHint,
            _ => PosAppStrings.StoredValuePinApproveHintDebt(approve.Detail ?? ""),
        }).Trim(),
        _ => PosAppStrings.PosPinSwitchHint,
    };

    private static Button PadKey(string label, bool enabled, Action onClick)
    {
        // Ids are built from the label, for example pin-key-7 or pin-key-⌫.
        var key = Ux.Button(label, Ux.Id("pin-key-" + label), onClick, enabled: enabled);
        key.FontSize = 22;
        key.MinHeight = 64;
        key.Margin = new Thickness(4);
        key.Focusable = false; // keep typing in the pad
        return key;
    }

    /// <summary>Minimal 3-column lay-out.</summary>
    private sealed class UniformGrid4
    {
        /// <summary>
        /// Children fill row by row across three columns, so the order of Add calls decides where
        /// each key appears.
        /// </summary>
        public UniformGrid Panel { get; } = new() { Columns = 3 };

        public void Add(UIElement el) => Panel.Children.Add(el);
    }
}
