/*
 * Shows a point-of-sale payment sheet and rebuilds its whole WPF tree from the checkout host's
 * state snapshot every time that state, the order detail or the cash shift changes. Attach reacts
 * to host state on the shell dispatcher: it opens one PaymentView while the checkout is open,
 * calls Render on it after every change, and closes it when the checkout closes. Render resets
 * local form fields when it sees a new order or sheet key, then draws either the result panel or
 * the form. The form reuses long-lived TextBoxes, so typed text and focus survive each rebuild.
 * User actions call host methods such as ConfirmAsync and the gift card, corporate and debt calls,
 * and the host's next state change triggers the next render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Auth.Canon;
using Garvora.Core.Support;
using Garvora.Orders.Pay;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using PayTender = Garvora.Orders.Pay.CashTender;

namespace DravaTra.App.Screens;

/// <summary>
/// Payment sheet: method → tip → totals → cash tender → cash shift → confirm.
/// The same sheet flips to the result panel.
/// A failed send shows an inline error with a retry button.
/// </summary>
public sealed class PaymentView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosCheckout _checkout;
    private readonly CheckoutHost _host;
    /// <summary>
    /// Holds the framed sheet; its content is replaced on every render. It is not a tab stop, so
    /// keyboard focus goes into the form rather than to this wrapper.
    /// </summary>
    private readonly ContentControl _frame = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Both boxes are created once and reused on every rebuild, so their text survives. Each render
    /// detaches them from the previous tree before adding them again.
    /// </summary>
    private readonly TextBox _customTip;
    private readonly TextBox _cash;

    /// <summary>
    /// Compared with the paying order's id on each render; a different id triggers the full
    /// per-order reset in Render.
    /// </summary>
    private string? _orderId;       // paying order identity
    /// <summary>
    /// Copy of the state's SheetKey. When the state carries a different value for the same order,
    /// only the form fields are reset and the loaded shifts are kept.
    /// </summary>
    private int _sheetKey;          // open life
    /// <summary>
    /// The last seen count of applied gift cards; when it changes, Render may move the method off
    /// "giftcard".
    /// </summary>
    private int _appliedCards;
    /// <summary>
    /// Whether a corporate payment was applied at the last render; a change may move the method off
    /// "corporate".
    /// </summary>
    private bool _corpApplied;
    /// <summary>
    /// One of "cash", "card", "online", "giftcard", "corporate" or "debt"; MethodLabel and Form
    /// branch on these exact strings.
    /// </summary>
    private string _method = "cash";
    /// <summary>
    /// A percent picked from a chip, 0 for no tip, or null when the custom tip box is in use.
    /// </summary>
    private int? _tipPercent = 0;
    /// <summary>
    /// Null until LoadShiftsAsync completes; both the shift picker and the pay-blocked check read
    /// it.
    /// </summary>
    private IReadOnlyList<CashShiftRecord>? _shifts;
    /// <summary>
    /// Id of the chosen cash shift, or empty when none is chosen; Submit and the debt payment look
    /// the shift record up by this id.
    /// </summary>
    private string _shiftId = "";
    private string? _shiftKey;      // dedupes shift changes to one call
    /// <summary>
    /// Set by Submit so that a second confirm is ignored; only ResetForm clears it.
    /// </summary>
    private bool _submitted;
    /// <summary>
    /// Set by Attach just before it closes the sheet, so that OnClosed skips retracting the payment
    /// or result in the host.
    /// </summary>
    private bool _closingByState;
    /// <summary>
    /// The Enter key action for the current layout. Render clears it first, and only the section
    /// that draws a matching enabled button sets it again.
    /// </summary>
    private Action? _primary;

    private readonly TextBox _gcCode;
    private readonly TextBox _gcAmount;
    private readonly TextBox _corpCode;
    private readonly TextBox _corpAmount;
    private readonly TextBox _debtSearch;
    private readonly TextBox _debtPhone;
    private readonly TextBox _debtName;
    /// <summary>
    /// The card id and suggested amount last written into the gift card amount box. The box is only
    /// overwritten when this pair changes, so a cashier's own edit is not replaced on every render.
    /// </summary>
    private (string?, double?) _gcPreviewKey;
    /// <summary>
    /// The same guard for the corporate amount box, keyed by account id and suggested amount.
    /// </summary>
    private (string?, double?) _corpPreviewKey;
    /// <summary>
    /// The debt guest that was picked or created; while it is null, the debt section shows search
    /// and create instead of the pay view.
    /// </summary>
    private DebtGuest? _debtGuest;
    /// <summary>
    /// Set when the new-guest phone fails validation; any edit of the phone box clears it.
    /// </summary>
    private bool _phoneError;

    /// <summary>
    /// Private: only Attach creates the view, one per open life of the sheet.
    /// </summary>
    private PaymentView(PosShell shell, PosCheckout checkout)
    {
        _shell = shell;
        _checkout = checkout;
        _host = checkout.Host;

        _customTip = Ux.Input(null, PosAppStrings.PosTip, "", false, true, 0);
        _cash = Ux.Input(Ux.Id("payment-cash-received"), PosAppStrings.CashTenderReceived, "", false, true, 0);
        _cash.FontSize = 18;
        // Typing in either box re-renders, so the tip, totals, change and shortfall follow each
        // keystroke.
        _customTip.TextChanged += (_, _) => Render();
        _cash.TextChanged += (_, _) => Render();

        _gcCode = Ux.Input(Ux.Id("payment-giftcard-code"), PosAppStrings.StoredValueGcCodePlaceholder, "", false, false, 0);
        _gcAmount = Ux.Input(Ux.Id("payment-giftcard-amount"), PosAppStrings.StoredValueGcAmountLabel, "", false, true, 0);
        _corpCode = Ux.Input(Ux.Id("payment-corporate-code"), PosAppStrings.StoredValueCorpCodePlaceholder, "", false, false, 0);
        _corpAmount = Ux.Input(Ux.Id("payment-corporate-amount"), PosAppStrings.StoredValueCorpAmountLabel, "", false, true, 0);
        _debtSearch = Ux.Input(Ux.Id("payment-debt-search"), PosAppStrings.StoredValueDebtSearchPlaceholder, "", false, false, 0);
        _debtPhone = Ux.Input(Ux.Id("payment-debt-new-phone"), PosAppStrings.StoredValueDebtPhonePlaceholder, "", false, false, 0);
        _debtName = Ux.Input(Ux.Id("payment-debt-new-name"), PosAppStrings.StoredValueDebtNamePlaceholder, "", false, false, 0);

        // Every stored-value box also re-renders on edit; the debt phone box also filters its
        // input.
        WireStoredValueInputs();

        Content = _frame;
        // Loaded can fire again when the control is re-added to a visual tree. Removing each
        // handler before adding it keeps a single subscription, and OnClosed removes both.
        Loaded += (_, _) =>
        {
            _checkout.Session.Monitor.DetailChanged -= OnDetail;
            _checkout.Session.Monitor.DetailChanged += OnDetail;
            _checkout.Models.Shift.State.Changed -= OnShift;
            _checkout.Models.Shift.State.Changed += OnShift;
        };
    }

    /// <summary>Shows the sheet while the checkout is open, rebuilds it on every
    /// state change, and closes it when the checkout is no longer open.
    /// All rendering below reads one state snapshot.</summary>
    public static void Attach(PosShell shell, PosCheckout checkout)
    {
        // The one open view for this checkout, captured by the handler below; it is null while no
        // sheet is shown.
        PaymentView? open = null;
        // Host state events are marshalled to the UI thread, and the state is read again when the
        // queued call runs, not when the event was raised.
        checkout.Host.State.Changed += _ => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!checkout.Host.State.Value.Open)
            {
                // The field is cleared before Close, and the flag marks a state-driven close, so
                // OnClosed does not call Dismiss or CloseResult on a checkout that is already
                // closed.
                if (open != null) { var last = open; open = null; last._closingByState = true; shell.Close(last); }
                return;
            }
            // If the user closed the sheet while the checkout stayed open, the shell no longer
            // holds it, so a fresh view with fresh fields is created and opened.
            if (open == null || !shell.IsOpen(open))
            {
                open = new(shell, checkout);
                shell.Open(open, "payment", SheetPlacement.Right, 560);
            }
            // Runs on every open-state change, including the one that first opened the sheet.
            open.Render();
        });
    }

    private void OnDetail(Garvora.Orders.State.DetailUi _) => Dispatcher.BeginInvoke(Render);
    /// <summary>
    /// Reloads the shift list only when the current shift id differs from the last one seen. For
    /// example, opening a shift through the "open shift" button changes the id from null to the new
    /// shift's id, so the picker is rebuilt with the loaded list.
    /// </summary>
    private void OnShift(CashShiftUiState s) =>
        Dispatcher.BeginInvoke(() =>
        {
            var id = s.Current?.Id;
            if (id == _shiftKey) return;
            _shiftKey = id;
            if (_host.State.Value.Paying is { } p)
                _ = LoadShiftsAsync(p.Order.LocationId);
        });

    private PosSession Session => _checkout.Session;

    // ========================= dismissal protocol =========================

    public bool CanDismiss
    {
        // Always dismissable when nothing is being paid; otherwise only while no card flow, gift
        // card, corporate or debt operation is busy.
        get
        {
            var s = _host.State.Value;
            return s.Paying is null
                || (!_checkout.Models.Card.Flow.Busy
                    && !s.GiftCard.Busy
                    && !s.Corporate.Busy
                    && !s.Debt.Busy);
        }
    }

    /// <summary>
    /// Returns false when the layout has no Enter action, so the caller knows Enter was not
    /// handled.
    /// </summary>
    public bool OnEnter()
    {
        if (_primary == null) return false;
        _primary();
        return true;
    }

    /// <summary>
    /// Back first dismisses a pending debt override prompt, then clears a chosen debt guest. When
    /// neither applies it returns false and does not close the sheet.
    /// </summary>
    public bool OnBack()
    {
        var s = _host.State.Value;
        if (s.Paying is null) return false;
        if (s.Debt.Confirm != null) { _host.DebtConfirmDismiss(); return true; }
        if (_method == "debt" && _debtGuest != null)
        { _debtGuest = null; Render(); return true; }
        return false;
    }

    /// <summary>
    /// Always drops both subscriptions. On a close the user started, it retracts whichever stage is
    /// active: it dismisses an unpaid checkout or closes a shown result.
    /// </summary>
    public void OnClosed()
    {
        _checkout.Session.Monitor.DetailChanged -= OnDetail;
        _checkout.Models.Shift.State.Changed -= OnShift;
        if (_closingByState) return;   // disappeared on its own — no retraction
        var s = _host.State.Value;
        if (s.Paying is { }) _host.Dismiss();
        else if (s.Progress is { }) _host.CloseResult();
    }

    /// <summary>
    /// Used as the frame's close action; it does nothing while an operation is busy.
    /// </summary>
    private void RequestClose()
    {
        if (CanDismiss) _shell.Close(this);
    }

    // ========================= form reset =========================

    private void ResetForm()
    {
        _method = "cash";
        _tipPercent = 0;
        _customTip.Text = "";
        _cash.Text = "";
        _submitted = false;
        ResetStoredValueInputs();
    }

    /// <summary>
    /// A failure other than cancellation is logged and treated as "no open shifts", so the picker
    /// and the pay-blocked check still get a list. A cancellation is not caught.
    /// </summary>
    private async Task LoadShiftsAsync(string locationId)
    {
        IReadOnlyList<CashShiftRecord> loaded;
        try { loaded = await _host.LoadOpenShiftsAsync(locationId); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("checkout", "открытые смены точки", e);
            loaded = Array.Empty<CashShiftRecord>();
        }
        // Called from the UI thread, so the code after the await resumes there. InitialShift picks
        // a default shift from the loaded list and the signed-in user's Sub.
        _shifts = loaded;
        _shiftId = CheckoutLogic.InitialShift(loaded, Session.Me.Value?.Sub);
        Render();
    }

    // ========================= render =========================

    private void Render()
    {
        // One snapshot for the whole render, so every section reads the same state.
        var s = _host.State.Value;

        // A new order resets everything local. A preferred method is used only when the order is
        // online; a preferred "debt" also starts loading debt data, the same way PickMethod does.
        if (s.Paying is { } fresh && fresh.Order.OrderId != _orderId)
        {
            _orderId = fresh.Order.OrderId;
            _sheetKey = s.SheetKey;
            _appliedCards = 0;
            _corpApplied = false;
            _shifts = null;
            _shiftId = "";
            _shiftKey = _checkout.Models.Shift.State.Value.Current?.Id;
            ResetForm();
            var preferred = _checkout.TakePreferredMethod();
            if (preferred != null && fresh.Offline is false)
            { _method = preferred; if (preferred == "debt") _host.DebtOpenAsync(); }
            // Shifts are loaded for the order's location. The result arrives later and triggers
            // its own render.
            _ = LoadShiftsAsync(fresh.Order.LocationId);
        }
        // For a new order, _sheetKey was already synced just above, so this extra reset only
        // happens when the key changes within the same order.
        if (s.SheetKey != _sheetKey) { _sheetKey = s.SheetKey; ResetForm(); }
        // When a gift card is applied (for example the count goes from 0 to 1), the gift card form
        // is left for cash, and the totals then list the applied card.
        if (s.GiftCard.Applied.Count != _appliedCards)
        {
            _appliedCards = s.GiftCard.Applied.Count;
            if (_appliedCards > 0 && _method == "giftcard") _method = "cash";
        }
        // Same rule for corporate: once a corporate payment is applied, the method falls back to
        // cash, and Form also stops offering the corporate chip.
        var corpApplied = s.Paying is not null && _host.CorporateApplied() is not null;
        if (corpApplied != _corpApplied)
        {
            _corpApplied = corpApplied;
            if (corpApplied && _method == "corporate") _method = "cash";
        }

        // A TextBox under focus must keep its caret across rebuilds.
        var focused = Keyboard.FocusedElement as TextBox;
        // The caret is read before the tree is replaced; rebuilding can move it.
        var caret = focused?.CaretIndex ?? 0;
        // Cleared so that Enter cannot run an action left over from the previous layout.
        _primary = null;

        UIElement body;
        // A payment in progress or finished takes precedence over the form, even if Paying is
        // still set.
        if (s.Progress is { } progress) body = Result(progress, s.ResultCurrency);
        else if (s.Paying is { } pay) body = Form(s, pay);
        else body = new StackPanel();

        _frame.Content = PosSheet.Frame(PosAppStrings.PosPayment, body, RequestClose);

        // Focus is restored at Input priority, after the new tree is in place, and only if the
        // focused box is still inside this view, as reused boxes are. The caret is clamped: a
        // saved caret of 5 in a box now holding 3 characters becomes 3.
        if (focused is not null && IsInside(focused))
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            {
                focused.Focus();
                focused.CaretIndex = Math.Min(caret, focused.Text.Length);
            });
    }

    /// <summary>
    /// Walks up through logical parents and falls back to visual parents, which covers boxes hosted
    /// in templates.
    /// </summary>
    private bool IsInside(DependencyObject d)
    {
        for (DependencyObject? cur = d; cur != null; cur = LogicalTreeHelper.GetParent(cur) ?? VisualTreeHelper.GetParent(cur))
            if (ReferenceEquals(cur, this)) return true;
        return false;
    }

    /// <summary>
    /// A WPF element can belong to only one parent. The reused TextBoxes are removed from their
    /// previous container before being placed in the new tree, otherwise adding them would throw.
    /// </summary>
    private static void Detach(FrameworkElement e)
    {
        if (e.Parent is Panel p) p.Children.Remove(e);
        else if (e.Parent is ContentControl cc) cc.Content = null;
        else if (e.Parent is Decorator d) d.Child = null;
    }

    /// <summary>
    /// An unknown key falls back to showing the raw string.
    /// </summary>
    private static string MethodLabel(string m) => m switch
    {
        "cash" => PosAppStrings.PosPaymentCash,
        "card" => PosAppStrings.PosPaymentCard,
        "online" => PosAppStrings.PosPaymentOnline,
        "giftcard" => PosAppStrings.StoredValueGcPayMethod,
        "debt" => PosAppStrings.StoredValueDebtPayMethod,
        "corporate" => PosAppStrings.StoredValueCorpPayMethod,
        _ => m,
    };

    /// <summary>The sheet's derived figures from one pay state — the same
    /// <see cref="CheckoutLogic.Figures"/> the confirm uses.</summary>
    private PaySheetFigures Figures(PayingState p) => CheckoutLogic.Figures(
        _host.Quote, p.Order.TotalAmount, p.CashDiscountPercent, _method,
        _tipPercent, _customTip.Text);

    /// <summary>The whole payment form.</summary>
    private UIElement Form(CheckoutUi s, PayingState p)
    {
        var cur = p.Currency;
        var panel = new StackPanel();

        panel.Children.Add(Ux.Section(PosAppStrings.PosPaymentMethod));
        // Cash, card and online are always offered; the chosen chip is the one whose key equals
        // _method.
        panel.Children.Add(Ux.Wrap(new[] { "cash", "card", "online" }
            .Select(m => (UIElement)TouchChip(MethodLabel(m), _method == m, null, () => PickMethod(m)))
            .ToArray()));

        // Stored-value methods are offered only online. The corporate chip needs the point to
        // allow it and no corporate payment already applied; the gift card chip stays after cards
        // are applied.
        if (!p.Offline)
        {
            var pays = new List<UIElement>
            {
                TouchChip("🎁 " + PosAppStrings.StoredValueGcPayMethod, _method == "giftcard", null, () => PickMethod("giftcard")),
            };
            if (_host.CorporateAvailable() && _host.CorporateApplied() is null)
                pays.Add(TouchChip("🏢 " + PosAppStrings.StoredValueCorpPayMethod, _method == "corporate", "payment-method-corporate", () => PickMethod("corporate")));
            pays.Add(TouchChip(PosAppStrings.StoredValueDebtPayMethod, _method == "debt", null, () => PickMethod("debt")));
            panel.Children.Add(Ux.Wrap(pays.ToArray()));
        }

        // Which terminal the charge runs against.
        if (_method == "card" && _host.CardTerminalLabel() is { } term)
        {
            var badge = Ux.Caption("💳 " + term);
            panel.Children.Add(Ux.Group("payment-card-terminal", badge, term));
        }

        // The location's screen view decides which optional parts (tips, quick cash chips) appear;
        // PosScreenView.None is used when no view is found.
        var screen = _checkout.Session.Controller.ViewFor(p.Order.LocationId)?.Screen ?? PosScreenView.None;
        if (!screen.Shows("tips"))
        {
            // The point's flow does not tip: no chips, and a stray typed figure must
            // not ride along into the tender.
            _tipPercent = 0;
            // Clearing the box raises TextChanged, which renders once more. By then the text is
            // empty, so the length check stops a repeat.
            if (_customTip.Text.Length > 0) _customTip.Text = "";
        }
        else
        {
            var tipHeader = Ux.Section(PosAppStrings.PosTip);
            tipHeader.Margin = new(0, 12, 0, 0);
            panel.Children.Add(tipHeader);
            // One chip per percent from CheckoutLogic.TipPercents, with 0 labeled as no tip.
            // Picking a chip clears the custom text so only one tip source is active.
            var tipRow = Ux.Wrap(CheckoutLogic.TipPercents.Select(pct =>
                    TouchChip(pct == 0 ? PosAppStrings.PosTipNone : $"{pct}%",
                        _tipPercent == pct, null, () =>
                    {
                        _tipPercent = pct;
                        _customTip.Text = "";
                        Render();
                    }))
                .Concat(new UIElement[]
                {
                    TouchChip(PosAppStrings.PosTipCustom, _tipPercent == null, null, () =>
                    {
                        // The custom chip switches to the typed tip and moves focus into the box
                        // once it is back in the tree.
                        _tipPercent = null; Render();
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => _customTip.Focus());
                    }),
                })
                .ToArray());
            panel.Children.Add(tipRow);
            // The custom tip box is shown only in custom mode; it is detached first because the
            // previous render may have placed it.
            if (_tipPercent == null)
            {
                Detach(_customTip);
                panel.Children.Add(Ux.Labeled(PosAppStrings.PosTip + " (" + cur + ")", _customTip));
            }
        }

        var fig = Figures(p);

        // The totals go in a fixed order: order discount, tax, bill total, tip, cash discount,
        // prepaid, and the bold grand total that is actually due.
        var totals = new StackPanel { Margin = new(0, 16, 0, 0) };
        if (fig.Quote is { OrderDiscount: > 0 } q)
            totals.Children.Add(Row2(PosAppStrings.BillDiscount, "−" + Ux.Price(q.OrderDiscount, cur)));
        if (fig.Quote is { Tax: > 0 } taxed)
            totals.Children.Add(Row2(taxed.TaxCaption ?? "Sales tax", Ux.Price(taxed.Tax, cur)));
        totals.Children.Add(Row2(PosAppStrings.PosTotal, Ux.Price(fig.BillLine, cur)));
        if (fig.Tip > 0) totals.Children.Add(Row2(PosAppStrings.PosTip, Ux.Price(fig.Tip, cur)));
        if (fig.DiscountApplied)
            totals.Children.Add(Row2("💵 " + PosAppStrings.PosCashDiscount + CheckoutLogic.PercentSuffix(p.CashDiscountPercent), "−" + Ux.Price(fig.CashDiscount, cur)));
        if (fig.Quote is { Paid: > 0 } prepaid)
            totals.Children.Add(Row2(PosAppStrings.BillPaid, "−" + Ux.Price(prepaid.Paid, cur)));
        totals.Children.Add(Row2(PosAppStrings.PosGrandTotal, Ux.Price(fig.Payable, cur), bold: true));
        if (_host.CorporateApplied() is { } corp)
        {
            // Minor units are divided by 100 for display, so a RedeemedMinor of 1250 shows as
            // 12.50. The client name is appended only when present.
            var line = $"🏢 {PosAppStrings.StoredValueCorpTicketLabel}: {Ux.Price(corp.RedeemedMinor / 100.0, cur)} · {corp.EmployeeName}" +
                       (string.IsNullOrWhiteSpace(corp.ClientName) ? "" : " · " + corp.ClientName);
            var corpLine = Ux.Caption(line);
            corpLine.Margin = new(0, 2, 0, 0);
            totals.Children.Add(Ux.Group("payment-corporate-applied", corpLine, line));
        }
        foreach (var card in s.GiftCard.Applied)
        {
            // One line per applied card, showing the amount taken and the balance left on it, each
            // converted from minor units.
            var line = $"🎁 {PosAppStrings.StoredValueGcTicketLabel}{(card.Last4 != null ? " ••" + card.Last4 : "")}: {Ux.Price(card.AppliedMinor / 100.0, cur)} · {PosAppStrings.StoredValueGcRemaining}: {Ux.Price(card.BalanceMinor / 100.0, cur)}";
            var line2 = Ux.Caption(line);
            line2.Margin = new(0, 2, 0, 0);
            totals.Children.Add(Ux.Group("payment-giftcard-applied", line2, line));
        }
        panel.Children.Add(totals);

        // Resolved for every method because CanConfirm takes the tender even when the method is
        // not cash.
        var tendered = PayTender.Resolve(_cash.Text, fig.Payable);
        if (_method == "cash")
            panel.Children.Add(CashSection(fig.Payable, tendered, cur, screen.Shows("quickCash")));

        // Passing true makes an open shift required, so the picker can show the blocking "open
        // shift" gate.
        var shiftPicker = ShiftSection(true);
        if (shiftPicker != null) panel.Children.Add(shiftPicker);

        // True when the shift state must block payment; it disables both the confirm button and
        // the debt pay button.
        var blocked = CheckoutLogic.PayBlocked(true, _shifts, _shiftId);

        // Stored-value methods end the form with their own section and never show the plain
        // mark-as-paid button.
        if (_method == "giftcard")
        {
            panel.Children.Add(GiftCardSection(s.GiftCard, cur, fig.Tip));
            return panel;
        }
        if (_method == "corporate")
        {
            panel.Children.Add(CorporateSection(s.Corporate, cur, fig.Tip));
            return panel;
        }
        if (_method == "debt")
        {
            // Debt charges the full payable amount and is enabled only when shifts do not block
            // payment.
            panel.Children.Add(DebtSection(s.Debt, cur, fig.Payable, !blocked, fig.Tip));
            return panel;
        }

        // Confirm depends on the shift block, a prior submit, the method and, for cash, whether
        // enough was tendered.
        var canConfirm = CheckoutLogic.CanConfirm(blocked, _submitted, _method, tendered);
        var confirm = Ux.Wide(Ux.Button(PosAppStrings.PosMarkAsPaid, "payment-confirm", () => Submit(), ButtonKind.Primary, canConfirm));
        confirm.Margin = new(0, 16, 0, 0);
        panel.Children.Add(confirm);
        // Enter confirms only when the button is enabled.
        if (canConfirm) _primary = () => Submit();
        return panel;
    }

    private void PickMethod(string m)
    {
        // Debt data is requested only when switching into debt, not when the debt chip is picked
        // again.
        if (m == "debt" && _method != "debt") _host.DebtOpenAsync();
        _method = m;
        Render();
    }

    private static ToggleButton TouchChip(string label, bool selected, string? testId, Action onClick)
    {
        var c = Ux.Chip(label, selected, testId, onClick);
        // The chip is kept at least 48 units tall for touch use.
        c.MinHeight = 48;
        return c;
    }

    private static FrameworkElement Row2(string label, string value, bool bold = false)
    {
        var row = Ux.Split(Ux.Text(label, "Garvora.Text.Body", bold: bold, wrap: true), Ux.Text(value, "Garvora.Text.Body", bold: bold, wrap: true));
        row.Margin = new(0, 2, 0, 2);
        return row;
    }

    /// <summary>Cash tender: the notes received (the tooltip shows the amount due
    /// while empty), optional quick chips (exact, then the next amounts above), and
    /// the change or the shortfall.</summary>
    private FrameworkElement CashSection(double due, PayTender.Result tender, string cur, bool quickCash)
    {
        // Detached first so the reused cash box can be placed in this section.
        var box = new StackPanel { Margin = new(0, 12, 0, 0) };
        Detach(_cash);
        // While the box is empty, its tooltip shows the amount due as a plain number.
        _cash.ToolTip = string.IsNullOrEmpty(_cash.Text)
            ? CheckoutLogic.PlainAmount(due) : PosAppStrings.CashTenderReceived;

        box.Children.Add(Ux.Labeled(PosAppStrings.CashTenderReceived + " (" + cur + ")", _cash));
        box.Children.Add(Ux.Caption(PosAppStrings.CashTenderReceivedHint));

        // The quick chips appear only where the point's screen shows them.
        var quick = quickCash ? PayTender.QuickOptions(due) : (IReadOnlyList<double>)[];
        if (quick.Count > 0)
        {
            var row = new WrapPanel { Margin = new(0, 4, 0, 0) };
            for (var i = 0; i < quick.Count; i++)
            {
                var option = quick[i];
                // The first option is labeled as exact and the others with their price. Clicking
                // one writes a plain amount into the box; that raises TextChanged and re-renders,
                // and QuickSelected then highlights the matching chip.
                row.Children.Add(TouchChip(
                    i == 0 ? PosAppStrings.CashTenderExact : Ux.Price(option, cur),
                    CheckoutLogic.QuickSelected(_cash.Text, option),
                    "payment-cash-quick-" + i, () => _cash.Text = CheckoutLogic.PlainAmount(option)));
            }
            box.Children.Add(row);
        }

        // Shows the change when the tender covers the due amount, otherwise the shortfall. For
        // example, 12.30 due with 10 received shows 2.30 short, after rounding with
        // DualPricing.Round2.
        if (tender.Enough)
        {
            var change = Ux.Text(PosAppStrings.CashTenderChange(Ux.Price(tender.Change, cur)), "Garvora.Text.Title", Ux.Rgb(0x166534u), true, true);
            box.Children.Add(Ux.Group("payment-cash-change", change, change.Text));
        }
        else
        {
            var shortfall = Ux.Text("⚠ " + PosAppStrings.CashTenderNotEnough(Ux.Price(DualPricing.Round2(due - tender.Received), cur)),
                "Garvora.Text.Title", Ux.Rgb(0x991B1Bu), true, true);
            box.Children.Add(Ux.Group("payment-cash-short", shortfall, shortfall.Text));
        }
        return box;
    }

    // ---------------- cash shift picker ----------------

    private FrameworkElement? ShiftSection(bool requireOpenShift)
    {
        // CheckoutLogic picks the kind from the loaded shifts. Hidden draws nothing, Required
        // blocks with an open-shift button, NoneOpen only warns, Single names the chosen cashier,
        // and Choice lists radio buttons.
        var kind = CheckoutLogic.ShiftSection(_shifts, requireOpenShift);
        if (kind == ShiftSectionKind.Hidden) return null;

        FrameworkElement picker;
        switch (kind)
        {
            case ShiftSectionKind.Required:
            {
                var open = Ux.Wide(Ux.Button(PosAppStrings.PosOpenShift, "shift-open-cta",
                    () => _shell.OpenCashShift(true), ButtonKind.Primary));
                open.Margin = new(0, 8, 0, 0);
                picker = Ux.Group("shift-required-gate",
                    Ux.Column(0, Ux.Banner(PosAppStrings.PosShiftRequired, BannerTone.Error), open),
                    PosAppStrings.PosShiftRequired);
                break;
            }
            case ShiftSectionKind.NoneOpen:
                picker = Ux.Banner(PosAppStrings.PosShiftNoOpenWarning, BannerTone.Warning, "shift-warning-none");
                break;
            case ShiftSectionKind.Single:
                var only = _shifts![0];
                // The cashier's name is shown, or their Sub when the name is missing.
                var line = Ux.Caption(PosAppStrings.PosShiftAutoSelected(only.Cashier.Name ?? only.Cashier.Sub));
                picker = Ux.Group("shift-auto-selected", line, line.Text);
                break;
            default: // Choice
                var stack = new StackPanel();
                stack.Children.Add(Ux.Section(PosAppStrings.PosShiftChoosePrompt));
                foreach (var shift in _shifts!)
                {
                    // Each option is built already checked or unchecked from _shiftId, before its
                    // Checked handler is attached.
                    var rb = new RadioButton
                    {
                        Content = PosAppStrings.PosShiftCashierLabel + ": " + (shift.Cashier.Name ?? shift.Cashier.Sub),
                        IsChecked = _shiftId == shift.Id,
                        GroupName = "pay-shift",
                        MinHeight = 48,
                        VerticalContentAlignment = VerticalAlignment.Center,
                    };
                    AutomationProperties.SetAutomationId(rb, "shift-option-" + shift.Id);
                    var id = shift.Id;
                    // Re-renders only when the pick actually changes, so re-checking the same
                    // shift does not start another rebuild.
                    rb.Checked += (_, _) => { if (_shiftId != id) { _shiftId = id; Render(); } };
                    stack.Children.Add(rb);
                }
                picker = Ux.Group("shift-picker", stack, PosAppStrings.PosShiftChoosePrompt);
                break;
        }
        picker.Margin = new(0, 12, 0, 0);
        return picker;
    }

    // ---------------- submit ----------------

    private void Submit()
    {
        // Ignores a second submit, or any submit once nothing is being paid. Figures and tender
        // are recomputed from the current text rather than taken from the last render.
        if (_submitted || _host.State.Value.Paying is not { } p) return;
        var fig = Figures(p);
        var tendered = PayTender.Resolve(_cash.Text, fig.Payable);

        // The same check as the button, with the submitted flag forced to false because it was
        // already tested above.
        if (!CheckoutLogic.CanConfirm(CheckoutLogic.PayBlocked(true, _shifts, _shiftId), false, _method, tendered)) return;
        // Set before the host call, so Enter or a second click during sending does nothing.
        _submitted = true;

        // When no loaded shift matches _shiftId, the shift id and cashier are sent as null.
        var shift = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
        // Not awaited: the host's progress state (sending, failed or done) drives the result
        // panel. Cash received is sent only for the cash method.
        _host.ConfirmAsync(new PayChoice(
            fig.Tip, _method,
            shift?.Id, shift?.Cashier.Sub,
            _method == "cash" ? tendered.Received : null));
        // Re-renders so the confirm button shows as disabled straight away.
        Render();
    }

    // ---------------- result panel ----------------

    /// <summary>The result panel: sending, failed with a retry, or done with the
    /// receipt, fiscal and confirmation status.</summary>
    private UIElement Result(PaymentProgress progress, string cur)
    {
        var panel = new StackPanel();
        switch (progress)
        {
            // An indeterminate bar with the sending text; this state sets no Enter action.
            case PaymentProgress.Sending:
                var bar = new ProgressBar { IsIndeterminate = true, Width = 28, Height = 6,
                    Margin = new(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
                panel.Children.Add(Ux.Group("payment-sending", Ux.Row(bar,
                    Ux.Text(PosAppStrings.PosPaySending, "Garvora.Text.Body", wrap: true)),
                    PosAppStrings.PosPaySending));
                break;

            case PaymentProgress.Failed f:
                var inner = Ux.Column(2,
                    Ux.Text("✖ " + PosAppStrings.PosPayFailedTitle, "Garvora.Text.Body", Ux.Rgb(0x991B1Bu), true, true),
                    Ux.Text(f.Error, "Garvora.Text.Caption", Ux.Rgb(0x991B1Bu), wrap: true));
                // Retry and close both go to the host; the panel changes when the host state
                // changes.
                var retry = Ux.Wide(Ux.Button(PosAppStrings.PosPayRetry, "payment-retry", () => _host.RetryAsync(), ButtonKind.Primary, true), 8);
                retry.Margin = new(0, 12, 0, 8);
                var closePay = Ux.Wide(Ux.Button(PosAppStrings.PosPayClose, "payment-close", () => _host.CloseResult(), ButtonKind.Normal, true));
                panel.Children.Add(Ux.Group("payment-failed", Ux.Column(0,
                    new Border { Background = Ux.Rgb(0xDC2626u, 0.12), CornerRadius = new(8), Padding = new(10), Child = inner },
                    retry, closePay), PosAppStrings.PosPayFailedTitle));
                // Enter retries a failed payment.
                _primary = () => _host.RetryAsync();
                break;

            case PaymentProgress.Done done:
                var done2 = new StackPanel();
                var headline = "✔ " + PosAppStrings.PosPaidSummary(Ux.Price(done.Total, cur), MethodLabel(done.Method), Ux.Price(done.Tip, cur));
                done2.Children.Add(new Border
                {
                    Background = Ux.Rgb(0x16A34Au, 0.12),
                    CornerRadius = new(8),
                    Padding = new(10),
                    Child = Ux.Text(headline, "Garvora.Text.Body", Ux.Rgb(0x166534u), true, true),
                });
                // A warning is shown only when recording the receipt explicitly failed; an unknown
                // state shows nothing.
                if (done.ReceiptRecorded is false)
                    done2.Children.Add(ResultLine("⚠", PosAppStrings.PosPayReceiptNotRecorded, Ux.Rgb(0x92400Eu), "payment-receipt-failed"));
                if (done.FiscalText is { } fiscalText)
                    done2.Children.Add(done.FiscalOk switch
                    {
                        true => ResultLine("🧾", fiscalText, null, "payment-fiscal-ok"),
                        false => ResultLine("⚠", fiscalText, Ux.Rgb(0x92400Eu), "payment-fiscal-failed"),
                        null => ResultLine("ℹ", fiscalText, null, "payment-fiscal-skipped"),
                    });
                // A null Canon outcome is shown as pending rather than as failed.
                switch (done.Canon)
                {
                    case CanonOutcome.Confirmed: done2.Children.Add(ResultLine("✔", PosAppStrings.PosPayCanonConfirmed, Ux.Rgb(0x166534u), "payment-canon-confirmed")); break;
                    case CanonOutcome.Unconfirmed: done2.Children.Add(ResultLine("✖", PosAppStrings.PosPayCanonUnconfirmed, Ux.Rgb(0x991B1Bu), "payment-canon-unconfirmed")); break;
                    case null: done2.Children.Add(ResultLine("⏳", PosAppStrings.PosPayCanonPending, null, "payment-canon-pending")); break;
                }
                var toTab = Ux.Wide(Ux.Button(PosAppStrings.PosPayToTables, "payment-to-tables", () => { _host.CloseResult(); }, ButtonKind.Primary));
                toTab.Margin = new(0, 16, 0, 0);
                done2.Children.Add(toTab);
                panel.Children.Add(Ux.Group("payment-done", done2, headline));
                // Enter leaves the finished payment the same way as the button.
                _primary = () => _host.CloseResult();
                break;
        }
        return panel;
    }

    /// <summary>
    /// Puts the icon before the text for display; the group gets the plain text.
    /// </summary>
    private static FrameworkElement ResultLine(string icon, string text, Brush? color, string testId)
    {
        var line = Ux.Text(icon + "  " + text, "Garvora.Text.Body", color, wrap: true);
        line.Margin = new(0, 4, 0, 0);
        return Ux.Group(testId, line, text);
    }

    // ========================= stored-value inputs =========================

    private void WireStoredValueInputs()
    {
        _gcCode.TextChanged += (_, _) => Render();
        _gcAmount.TextChanged += (_, _) => Render();
        _corpCode.TextChanged += (_, _) => Render();
        _corpAmount.TextChanged += (_, _) => Render();
        _debtSearch.TextChanged += (_, _) => Render();
        _debtName.TextChanged += (_, _) => Render();
        // Editing the phone clears the invalid-phone error before re-rendering.
        _debtPhone.TextChanged += (_, _) => { _phoneError = false; Render(); };
        // Typed text is rejected when it has any character other than a digit, a space, a plus or
        // a minus.
        _debtPhone.PreviewTextInput += (_, e) =>
            e.Handled = e.Text.Any(c => !char.IsDigit(c) && c != ' ' && c != '+' && c != '-');
        // The same rule for pasting: text such as "+7 900-1" is accepted, while any other
        // character cancels the whole paste.
        DataObject.AddPastingHandler(_debtPhone, (_, e) =>
        {
            if (e.DataObject.GetData(DataFormats.UnicodeText) is string s
                && s.Any(c => !char.IsDigit(c) && c != ' ' && c != '+' && c != '-'))
                e.CancelCommand();
        });
    }

    private void ResetStoredValueInputs()
    {
        // Resetting the preview keys lets the next preview fill its amount box again.
        _gcCode.Text = ""; _gcAmount.Text = ""; _gcPreviewKey = default;
        _corpCode.Text = ""; _corpAmount.Text = ""; _corpPreviewKey = default;
        _debtSearch.Text = ""; _debtPhone.Text = ""; _debtName.Text = "";
        _debtGuest = null; _phoneError = false;
    }

    // ---------------- gift card ----------------

    private FrameworkElement GiftCardSection(GiftCardUiState st, string cur, double tip)
    {
        var box = new StackPanel { Margin = new(0, 12, 0, 0) };
        Detach(_gcCode);
        Detach(_gcAmount);

        void Lookup()
        {
            if (!string.IsNullOrWhiteSpace(_gcCode.Text) && !_host.State.Value.GiftCard.Busy)
                _host.GiftCardLookupAsync(_gcCode.Text.Trim(), tip);
        }
        void Apply()
        {
            if (_host.State.Value.GiftCard.Busy) return;
            var value = PayTender.Parse(_gcAmount.Text) ?? 0;
            // An empty, unparsable or zero amount is ignored.
            if (value > 0) _host.GiftCardApplyAsync(value, tip);
        }

        var canLookup = !string.IsNullOrWhiteSpace(_gcCode.Text) && !st.Busy;
        var lookup = Ux.Button(PosAppStrings.StoredValueGcLookupBtn, "payment-giftcard-lookup", Lookup, ButtonKind.Normal, canLookup);
        lookup.Margin = new(8, 0, 0, 0);
        lookup.VerticalAlignment = VerticalAlignment.Bottom;
        var codeRow = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(lookup, Dock.Right);
        codeRow.Children.Add(lookup);
        codeRow.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcCodePlaceholder, _gcCode));
        box.Children.Add(codeRow);

        if (st.Preview is { } preview)
        {
            // The amount box is filled from the suggestion only when the card or the suggestion
            // changes. For example, a first preview with 15 suggested writes "15", and later
            // renders keep whatever the cashier typed.
            if (_gcPreviewKey != (preview.CardId, st.Suggested))
            {
                _gcPreviewKey = (preview.CardId, st.Suggested);
                _gcAmount.Text = st.Suggested is { } suggested ? PayTender.PlainAmount(suggested) : "";
            }
            var details = new StackPanel { Margin = new(0, 8, 0, 0) };
            details.Children.Add(Row2(PosAppStrings.StoredValueGcCardLabel, preview.Last4 != null ? "••" + preview.Last4 : ""));
            details.Children.Add(Row2(PosAppStrings.StoredValueGcBalanceLabel, Ux.Price(preview.BalanceMinor / 100.0, cur)));
            if (!string.IsNullOrWhiteSpace(preview.ExpiresAt))
                details.Children.Add(Row2(PosAppStrings.StoredValueGcExpiresLabel,
                    preview.ExpiresAt.Length > 10 ? preview.ExpiresAt.Substring(0, 10) : preview.ExpiresAt));
            box.Children.Add(details);

            var amountField = Ux.Labeled(PosAppStrings.StoredValueGcAmountLabel + " (" + cur + ")", _gcAmount);
            amountField.Margin = new(0, 8, 0, 0);
            box.Children.Add(amountField);

            var canApply = !st.Busy && (PayTender.Parse(_gcAmount.Text) ?? 0) > 0;
            var apply = Ux.Wide(Ux.Button(PosAppStrings.StoredValueGcConfirm, "payment-giftcard-apply", Apply, ButtonKind.Primary, canApply));
            apply.Margin = new(0, 8, 0, 0);
            box.Children.Add(apply);
            // Enter looks up the code while focus is in the code box, otherwise it applies when
            // the apply button is enabled.
            _primary = () =>
            {
                if (_gcCode.IsKeyboardFocusWithin) Lookup();
                else if (canApply) Apply();
            };
        }
        else
        {
            // With no preview, the key is cleared so that a later preview of the same card refills
            // the amount.
            _gcPreviewKey = default;
            if (canLookup) _primary = Lookup;
        }

        if (st.Busy)
            box.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new(0, 8, 0, 0) });
        // Errors from the host are shown under the section.
        if (st.Error is { } error)
            box.Children.Add(ErrorLine(error, "payment-giftcard-error"));
        return box;
    }

    // ---------------- corporate account ----------------

    private FrameworkElement CorporateSection(CorporateUiState st, string cur, double tip)
    {
        var box = new StackPanel { Margin = new(0, 12, 0, 0) };
        Detach(_corpCode);
        Detach(_corpAmount);

        void Lookup()
        {
            if (!string.IsNullOrWhiteSpace(_corpCode.Text) && !_host.State.Value.Corporate.Busy)
                _host.CorporateLookupAsync(_corpCode.Text.Trim(), tip);
        }
        void Apply()
        {
            if (_host.State.Value.Corporate.Busy) return;
            var value = PayTender.Parse(_corpAmount.Text) ?? 0;
            if (value > 0) _host.CorporateApplyAsync(value, tip);
        }

        var canLookup = !string.IsNullOrWhiteSpace(_corpCode.Text) && !st.Busy;
        var lookup = Ux.Button(PosAppStrings.StoredValueCorpLookupBtn, "payment-corporate-lookup", Lookup, ButtonKind.Normal, canLookup);
        lookup.Margin = new(8, 0, 0, 0);
        lookup.VerticalAlignment = VerticalAlignment.Bottom;
        var codeRow = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(lookup, Dock.Right);
        codeRow.Children.Add(lookup);
        codeRow.Children.Add(Ux.Labeled(PosAppStrings.StoredValueCorpCodePlaceholder, _corpCode));
        box.Children.Add(codeRow);

        if (st.Preview is { } preview)
        {
            if (_corpPreviewKey != (preview.AccountId, st.Suggested))
            {
                _corpPreviewKey = (preview.AccountId, st.Suggested);
                _corpAmount.Text = st.Suggested is { } suggested ? PayTender.PlainAmount(suggested) : "";
            }
            var details = new StackPanel { Margin = new(0, 8, 0, 0) };
            details.Children.Add(Row2(PosAppStrings.StoredValueCorpEmployeeLabel, preview.EmployeeName));
            if (!string.IsNullOrWhiteSpace(preview.ClientName))
                details.Children.Add(Row2(PosAppStrings.StoredValueCorpCompanyLabel, preview.ClientName));
            // Postpaid accounts show no balance; every account shows what it can spend today.
            if (!preview.Postpaid)
                details.Children.Add(Row2(PosAppStrings.StoredValueCorpBalanceLabel, Ux.Price(preview.BalanceMinor / 100.0, cur)));
            var spendable = Ux.Price(preview.SpendableMinor / 100.0, cur);
            details.Children.Add(Ux.Group("payment-corporate-spendable",
                Row2(PosAppStrings.StoredValueCorpSpendableToday, spendable, bold: true),
                PosAppStrings.StoredValueCorpSpendableToday + ": " + spendable));
            box.Children.Add(details);

            var amountField = Ux.Labeled(PosAppStrings.StoredValueCorpAmountLabel + " (" + cur + ")", _corpAmount);
            amountField.Margin = new(0, 8, 0, 0);
            box.Children.Add(amountField);

            var canApply = !st.Busy && (PayTender.Parse(_corpAmount.Text) ?? 0) > 0;
            var apply = Ux.Wide(Ux.Button(PosAppStrings.StoredValueCorpConfirm, "payment-corporate-apply", Apply, ButtonKind.Primary, canApply));
            apply.Margin = new(0, 8, 0, 0);
            box.Children.Add(apply);
            _primary = () =>
            {
                if (_corpCode.IsKeyboardFocusWithin) Lookup();
                else if (canApply) Apply();
            };
        }
        else
        {
            _corpPreviewKey = default;
            if (canLookup) _primary = Lookup;
        }

        if (st.Busy)
            box.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new(0, 8, 0, 0) });
        if (st.Error is { } error)
            box.Children.Add(ErrorLine(error, "payment-corporate-error"));
        return box;
    }

    // ---------------- guest debt ----------------

    private FrameworkElement DebtSection(DebtUiState st, string cur, double amount, bool enabled, double tip)
    {
        var box = new StackPanel { Margin = new(0, 12, 0, 0) };
        box.Children.Add(Ux.Section(PosAppStrings.StoredValueDebtTitle));
        // Balances per guest are computed from the loaded debt records and shown next to search
        // matches.
        var balances = Debts.Balances(st.Records);
        // Captured at render time; the Pay function charges this guest even if the field changes
        // before it runs.
        var guest = _debtGuest;

        // Rejects an invalid phone by showing the error. Otherwise it stores the normalized phone
        // and the trimmed name, or null when the name is blank.
        void CreateGuest()
        {
            if (!Debts.PhoneValid(_debtPhone.Text))
            {
                _phoneError = true;
                Render();
                return;
            }
            var name = _debtName.Text.Trim();
            _debtGuest = new DebtGuest(Debts.NormalizePhone(_debtPhone.Text), name.Length > 0 ? name : null);
            Render();
        }
        void Pay(bool confirmed)
        {
            var now = _host.State.Value;
            // Ignored while a debt operation is running or debt data is loading.
            if (now.Debt.Busy || now.Debt.Loading) return;
            var shift = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
            // Passes the tip, the selected shift (or nulls) and whether the cashier already
            // approved going over the limit.
            _host.PayDebtAsync(tip, shift?.Id, shift?.Cashier.Sub, guest, confirmed);
        }

        if (guest == null)
        {
            Detach(_debtSearch);
            Detach(_debtPhone);
            Detach(_debtName);
            box.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtSearchPlaceholder, _debtSearch));
            // While debt data loads, a bar replaces the match list.
            if (st.Loading)
            {
                box.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new(0, 8, 0, 0) });
            }
            else
            {
                // At most 8 directory entries that match the search text are listed.
                var matches = Debts.DirectoryMatches(st.Directory, balances, _debtSearch.Text, 8);
                if (matches.Count == 0)
                {
                    var none = Ux.Caption(PosAppStrings.StoredValueDebtNoMatches);
                    none.Margin = new(0, 6, 0, 0);
                    box.Children.Add(none);
                }
                foreach (var match in matches)
                {
                    var who = Ux.Column(0,
                        Ux.Text(match.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body", null, false, true),
                        Ux.Caption("+" + match.Phone));
                    // A guest's existing debt is shown only when it is positive.
                    UIElement content = match.Balance > 0
                        ? Ux.Split(who, Ux.Text(Ux.Price(match.Balance, cur), "Garvora.Text.Body", null, false, true))
                        : who;
                    var pick = new DebtGuest(match.Phone, match.Name);
                    var row = Ux.CardButton(content, "payment-debt-guest-" + match.Phone, match.Name + " +" + match.Phone,
                        () => { _debtGuest = pick; Render(); }, null, null, 1);
                    row.MinHeight = 48;
                    row.Margin = new(0, 4, 0, 0);
                    box.Children.Add(row);
                }
            }

            var newGuest = Ux.Section(PosAppStrings.StoredValueDebtNewGuest);
            newGuest.Margin = new(0, 12, 0, 0);
            box.Children.Add(newGuest);
            box.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtPhonePlaceholder, _debtPhone));
            var nameField = Ux.Labeled(PosAppStrings.StoredValueDebtNamePlaceholder, _debtName);
            nameField.Margin = new(0, 4, 0, 0);
            box.Children.Add(nameField);
            if (_phoneError)
                box.Children.Add(ErrorLine(PosAppStrings.StoredValueDebtPhoneInvalid, "payment-debt-phone-invalid"));
            var create = Ux.Wide(Ux.Button(PosAppStrings.StoredValueDebtCreateGuest, "payment-debt-create", CreateGuest, ButtonKind.Normal, true));
            create.Margin = new(0, 8, 0, 0);
            box.Children.Add(create);
            // Enter creates a guest only while focus is in the phone or name box; otherwise it
            // does nothing here.
            _primary = () =>
            {
                if (_debtPhone.IsKeyboardFocusWithin || _debtName.IsKeyboardFocusWithin) CreateGuest();
            };
            return box;
        }

        var changeGuest = Ux.Button(PosAppStrings.StoredValueDebtChangeGuest, "payment-debt-change",
            () => { _debtGuest = null; Render(); }, ButtonKind.Normal, true);
        var header = Ux.Split(Ux.Column(0,
            Ux.Text(guest.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body", null, true, true),
            Ux.Caption("+" + guest.Phone)), changeGuest);
        header.Margin = new(0, 6, 0, 0);
        box.Children.Add(header);

        // The balance is looked up by the guest's phone, and the limit is stored in minor units.
        var balance = Debts.BalanceOf(st.Records, guest.Phone);
        box.Children.Add(Row2(PosAppStrings.StoredValueDebtBalanceLabel, Ux.Price(balance, cur)));
        if (st.LimitMinor is { } limit)
            box.Children.Add(Row2(PosAppStrings.StoredValueDebtLimitLabel, Ux.Price(limit / 100.0, cur)));
        box.Children.Add(Row2(PosAppStrings.StoredValueDebtAmountLabel, Ux.Price(amount, cur), bold: true));

        // Warns when this charge would take the guest over the limit. The wording depends on
        // whether Debts.Gate lets this cashier approve it; a missing limit is shown as 0.
        if (Debts.LimitExceeded(balance, amount, st.LimitMinor))
        {
            var gate = Debts.Gate(true, st.CanApprove);
            var owed = Ux.Price(balance, cur);
            var adding = Ux.Price(amount, cur);
            var cap = Ux.Price(st.LimitMinor.GetValueOrDefault() / 100.0, cur);
            var warning = gate == DebtLimitGate.SelfApprove
                ? PosAppStrings.StoredValueDebtLimitExceededSelf(owed, adding, cap)
                : PosAppStrings.StoredValueDebtLimitExceeded(owed, adding, cap);
            var warningBox = new Border
            {
                Background = Ux.Rgb(0xF59E0Bu, 0.12),
                CornerRadius = new(8),
                Padding = new(10),
                Margin = new(0, 6, 0, 0),
                Child = Ux.Text("⚠ " + warning, "Garvora.Text.Caption", Ux.Rgb(0x92400Eu), false, true),
            };
            box.Children.Add(Ux.Group("payment-debt-limit", warningBox, warning));
        }

        var hint = Ux.Caption(PosAppStrings.StoredValueDebtHint);
        hint.Margin = new(0, 6, 0, 0);
        box.Children.Add(hint);
        if (st.Error is { } error)
            box.Children.Add(ErrorLine(error, "payment-debt-error"));

        // Paying needs the shift gate open, nothing busy or loading, and a positive amount. The
        // button is also disabled while an override prompt is open.
        var canPay = enabled && !st.Busy && !st.Loading && amount > 0;
        var confirm = Ux.Wide(Ux.Button(
            st.Busy ? "⏳ " + PosAppStrings.StoredValueDebtConfirm : PosAppStrings.StoredValueDebtConfirm,
            "payment-debt-confirm", () => Pay(false), ButtonKind.Primary, canPay && st.Confirm == null));
        confirm.Margin = new(0, 12, 0, 0);
        box.Children.Add(confirm);
        if (canPay && st.Confirm == null) _primary = () => Pay(false);

        // The host asks for an explicit override. The danger button repeats the payment with
        // confirmed set to true, Cancel dismisses the prompt, and both Enter and focus go to the
        // override.
        if (st.Confirm is { } confirmText)
        {
            var overrideBtn = Ux.Button(PosAppStrings.StoredValueDebtConfirm, "payment-debt-override", () => Pay(true), ButtonKind.Danger, true);
            var cancel = Ux.Button(PosAppStrings.PosCancel, null, () => _host.DebtConfirmDismiss(), ButtonKind.Normal, true);
            box.Children.Add(new Border
            {
                BorderBrush = Ux.Rgb(0xB91C1Cu),
                BorderThickness = new(1),
                CornerRadius = new(8),
                Padding = new(12),
                Margin = new(0, 12, 0, 0),
                Child = Ux.Column(8,
                    Ux.Text(PosAppStrings.StoredValueDebtTitle, "Garvora.Text.Body", null, true, true),
                    Ux.Text(confirmText, "Garvora.Text.Body", null, false, true),
                    PosSheet.Actions(cancel, overrideBtn)),
            });
            _primary = () => Pay(true);
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () => overrideBtn.Focus());
        }
        return box;
    }

    /// <summary>
    /// A warning line grouped under a test id; the group carries the text without the icon.
    /// </summary>
    private static FrameworkElement ErrorLine(string text, string testId)
    {
        var line = Ux.Text("⚠ " + text, "Garvora.Text.Caption", Ux.Rgb(0x991B1Bu), false, true);
        line.Margin = new(0, 6, 0, 0);
        return Ux.Group(testId, line, text);
    }
}
