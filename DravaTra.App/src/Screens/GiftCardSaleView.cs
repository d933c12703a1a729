/*
 * Shows a gift-card sale sheet with two stages chosen by the snapshot. While ui.Issued is null it
 * shows an entry form with amount, optional email, method chips, a liability hint and errors. Once
 * a card is issued it shows the code, the amount, a warning, and Done plus an optional print
 * action. Render stores the GiftCardSaleUi snapshot, and Rerender rebuilds from it plus _method
 * and _localError, detaching the two long-lived text boxes first so they can be re-added. Confirm
 * requires a positive amount before starting ConfirmGiftCardSaleAsync.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Media = System.Windows.Media;

namespace DravaTra.App.Screens;

/// <summary>The gift-card sale sheet: enter an amount, optionally an email,
/// pick a method and confirm. Once issued, the sheet shows the code and the
/// amount, and offers a printed voucher where vouchers are enabled.</summary>
internal sealed class GiftCardSaleView : UserControl, IPosSheet
{
    private readonly PosStandaloneSale _model;
    private readonly TextBox _amount = Ux.Input(Ux.Id("pos-gc-sale-amount"),
        PosAppStrings.StoredValueGcSaleAmountLabel, "", false, true);

    private readonly TextBox _email = Ux.Input(Ux.Id("pos-gc-sale-email"),
        PosAppStrings.StoredValueGcSaleEmailLabel);

    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    private GiftCardSaleUi? _ui;
    private string _method = "cash";
    /// <summary>
    /// Message set by Confirm when the amount is missing or not positive; typing in the amount box
    /// clears it.
    /// </summary>
    private string? _localError;

    public GiftCardSaleView(PosStandaloneSale model)
    {
        _model = model;
        // As in the debt sheet, typing an amount rebuilds only when a local error needs clearing,
        // so the amount box keeps focus.
        _amount.TextChanged += (_, _) =>
        {
            if (_localError is null) return;
            _localError = null;
            Rerender();
        };
        // The email box rebuilds on every keystroke because the email hint depends on whether the
        // trimmed text is empty. Focus and caret are captured first, because detaching drops
        // focus, and are restored right after the rebuild.
        _email.TextChanged += (_, _) =>
        {
            var focused = _email.IsKeyboardFocused;
            var caret = _email.CaretIndex;
            Rerender();
            if (!focused) return;
            _email.Focus();
            _email.CaretIndex = caret;
        };
        Content = PosSheet.Frame(PosAppStrings.StoredValueGcSellTitle, _body, model.DismissGiftCardSale,
            "pos-gc-sale-sheet", footer: _footer);
        // The amount is the only required field, so it gets focus first.
        Loaded += (_, _) => _amount.Focus();
    }

    public bool CanDismiss => _ui is not { Busy: true } && !_model.CardBusy;
    public void OnClosed() => _model.DismissGiftCardSale();

    public bool OnEnter()
    {
        // After issue, Enter closes the sheet; before issue, it tries to confirm. It always
        // returns true, so Enter is consumed.
        if (_ui?.Issued is not null) _model.DismissGiftCardSale();
        else Confirm();
        return true;
    }

    public void Render(GiftCardSaleUi ui)
    {
        _ui = ui;
        Rerender();
    }

    private void Confirm()
    {
        var ui = _ui;
        // A busy or already issued snapshot, or no snapshot at all, ignores the request, so
        // repeated Enter presses cannot start a second sale.
        if (ui is not { Busy: false, Issued: null }) return;
        var amount = StandaloneSaleViews.ParseAmount(_amount.Text);
        // Written as a negated comparison, so zero, negatives, and any null or NaN result from
        // ParseAmount all fail the check.
        if (!(amount > 0))
        {
            _localError = PosAppStrings.StoredValueGcSaleAmountRequired;
            Rerender();
            return;
        }

        // A blank or whitespace-only email is sent as null.
        var email = _email.Text.Trim();
        _ = _model.ConfirmGiftCardSaleAsync(amount, _method, email.Length > 0 ? email : null);
    }

    private void Rerender()
    {
        if (_ui is not { } ui) return;
        Detach(_amount);
        Detach(_email);
        _body.Children.Clear();

        // The issued stage does not re-add the input boxes; they stay detached.
        if (ui.Issued is { } issued)
        {
            _body.Children.Add(Ux.Text(issued.Emailed
                    ? PosAppStrings.StoredValueGcSaleIssuedEmailed
                    : PosAppStrings.StoredValueGcSaleIssued, "Garvora.Text.Body"));
            // The issued code is shown here once.
            var codeHeader = Ux.Section(PosAppStrings.StoredValueGcCouponCode);
            codeHeader.Margin = new Thickness(0, 12, 0, 0);
            _body.Children.Add(codeHeader);
            // A read-only TextBox lets the code be selected and copied but not edited.
            var codeBox = new TextBox { Text = issued.Code, IsReadOnly = true, FontFamily = new Media.FontFamily("Cascadia Mono, Consolas, Segoe UI Emoji") };
            codeBox.SetResourceReference(FrameworkElement.StyleProperty, "Pos.TextBox");
            codeBox.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Key");
            codeBox.SetResourceReference(Control.FontWeightProperty, "Pos.Weight.Bold");
            _body.Children.Add(Ux.Group("pos-gc-sale-code", codeBox, issued.Code));
            _body.Children.Add(MoneyUx.Numeric(Ux.Text($"{PosAppStrings.StoredValueGcCouponAmount}: {Ux.Price(issued.Amount, ui.Currency)}", "Garvora.Text.Body")));
            var warning = Ux.Caption(PosAppStrings.StoredValueGcCodeOnceWarning);
            MoneyUx.Toned(warning, BannerTone.Error);
            warning.Margin = new Thickness(0, 8, 0, 0);
            _body.Children.Add(warning);
            var done = Ux.Button(PosAppStrings.StoredValueGcSaleDone, Ux.Id("pos-gc-sale-done"),
                _model.DismissGiftCardSale, ButtonKind.Primary);
            // The print action is offered only when vouchers are enabled for this session and
            // location.
            if (PosPaperDocs.VoucherOn(_model.Session, ui.LocationId))
            {
                // Copies the method used for this sale into a local, so the voucher lambda prints
                // that method.
                var method = _method;
                var print = Ux.Button(new PosPrintDocsWords(_model.Session.Locale).VoucherButton, Ux.Id("pos-gc-sale-print"),
                    () => PosPaperDocs.VoucherAsync(_model.Session, ui.LocationId, ui.Currency, issued, method),
                    ButtonKind.Tonal);
                _footer.Content = PosSheet.Actions(print, done);
            }
            else _footer.Content = PosSheet.Actions(done);
            return;
        }

        // Both inputs are disabled while a request runs, along with the chips and footer buttons
        // below.
        _amount.IsEnabled = _email.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcSaleAmountLabel, _amount));
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcSaleEmailLabel, _email));
        if (_email.Text.Trim().Length > 0)
            _body.Children.Add(Ux.Caption(PosAppStrings.StoredValueGcSaleEmailHint));
        _body.Children.Add(StandaloneSaleViews.MethodChips(_method, !ui.Busy, m => { _method = m; Rerender(); }));
        var liability = Ux.Caption(PosAppStrings.StoredValueGcSaleLiabilityHint);
        liability.Margin = new Thickness(0, 8, 0, 0);
        _body.Children.Add(liability);
        // A local message hides any model error until the amount is edited.
        var err = _localError ?? ui.Error;
        if (err is not null)
            _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-gc-sale-error"), err));
        if (ui.Busy) _body.Children.Add(MoneyUx.Busy());
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.DismissGiftCardSale, ButtonKind.Quiet, enabled: !ui.Busy),
            Ux.Button(PosAppStrings.StoredValueGcSaleConfirm, Ux.Id("pos-gc-sale-confirm"), Confirm, ButtonKind.Critical, enabled: !ui.Busy));
    }

    // Reparent-safe detach (see DebtRepayView.Detach).
    private static void Detach(FrameworkElement el)
    {
        switch (el.Parent as DependencyObject)
        {
            case Panel p: p.Children.Remove(el); break;
            case Decorator d: d.Child = null; break;
            case ContentControl cc: cc.Content = null; break;
        }
    }
}
