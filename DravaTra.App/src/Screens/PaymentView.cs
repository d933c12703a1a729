/*
 * Drives the checkout payment sheet: the static Attach method follows the checkout host's state,
 * opening one sheet when the state is open, closing it when the state turns closed, and
 * re-rendering after every change on the UI thread. Render picks one of four bodies from the host
 * state: a result, a fiscal-first panel, the live form or an empty panel. Typing goes through
 * RenderLive, which patches the live form in place and falls back to a full Render when it cannot.
 * Per-order fields are reset whenever a new order id arrives. OnClosed unsubscribes, starts or
 * disarms receipt delivery, and dismisses the host unless the state machine did the closing.
 */
using System.Windows; using System.Windows.Automation; using System.Windows.Controls; using System.Windows.Input; using System.Windows.Media; using System.Windows.Threading;
using Garvora.Core.Models; using Garvora.Core.Support; using Garvora.Orders.Pay; using Garvora.Orders.State; using DravaTra.App.Strings; using DravaTra.App.Session; using DravaTra.App.Ui; using DravaTra.Catalog; using DravaTra.Host; using DravaTra.Icons; using DravaTra.Money; using DravaTra.Taking; using Garvora.UI.Input; using Garvora.UI.Localization; using static DravaTra.App.Ui.Ux;
namespace DravaTra.App.Screens;



public sealed partial class PaymentView : UserControl, IPosSheet
{
	readonly PosShell _shell;
	readonly PosCheckout _checkout;
	readonly CheckoutHost _host;
	/// <summary>
	/// Holds the whole sheet; it cannot take focus, so Tab goes straight to the controls inside.
	/// </summary>
	readonly ContentControl _frame = new() { IsTabStop = false, Focusable = false };
	readonly TextBox _customTip = Input(null, PosAppStrings.PosTip, "", false, true);
	readonly TextBox _cash = Input(Id("payment-cash-received"), PosAppStrings.CashTenderReceived, "", false, true);
	string? _orderId;
	string? _orderLocationId;
	OrderSummary? _paperOrder;
	UIElement? _footer;
	/// <summary>
	/// Last sheet key seen from the host state; when the state carries a different key, the form
	/// inputs are reset.
	/// </summary>
	int _sheetKey;
	/// <summary>
	/// Count of applied gift cards at the last render; a change with the gift card method selected
	/// switches the method back to cash.
	/// </summary>
	int _appliedCards;
	bool _corpApplied;
	string _method = "cash";
	int? _tipPercent = 0;
	IReadOnlyList<CashShiftRecord>? _shifts;
	string _shiftId = "";
	string? _shiftKey;
	bool _submitted;
	/// <summary>
	/// Set by Attach just before closing, so that OnClosed does not call back into the host.
	/// </summary>
	bool _closingByState;
	Action? _primary;
	PosAutoNextSale? _sale;
	bool _autoNextFired;
	readonly TextBox _receiptContact;
	bool _paperless;
	ReceiptContactCaps _contactCaps = ReceiptContactCaps.None;
	ReceiptContact? _armedContact;
	string? _paidOrder;
	string? _deliveryFor;
	ReceiptDelivery? _delivery;
	readonly PaymentLiveForm _live = new();
	/// <summary>
	/// Reentrancy guard shared by Render and RenderLive; _renderAgain records a render requested
	/// while a pass is running.
	/// </summary>
	bool _building;
	bool _renderAgain;
	Func<Action?>? _primaryOf;
	bool _offlineResultSeen;
	string? _fiscalErrorShownFor;
	readonly Dictionary<string, (FrameworkElement View, string Result, PosIconName? Icon)> _doneButtons =
		new(StringComparer.Ordinal);
	string? _ffRefundAsk;
	string? _ffOtherAsk;
	const long QuickConfirmWindowMs = 10_000;
	static (string Order, long At, bool Debt)? _quick;
	TextBox? _mixCashBox;
	TextBox? _mixCardBox;
	bool _mixCardTouched;
	bool _mixSuppress;
	string _mixAutoCard = "";
	PaySheetOptions _opts = PaySheetOptions.None;
	TextBox? _fxBox;
	string? _optsWarmed;
	readonly TextBox _gcCode;
	readonly TextBox _gcAmount;
	readonly TextBox _corpCode;
	readonly TextBox _corpAmount;
	readonly TextBox _debtSearch;
	readonly TextBox _debtPhone;
	readonly TextBox _debtName;
	(string? Code, double? Amount) _gcPreviewKey;
	(string? Code, double? Amount) _corpPreviewKey;
	DebtGuest? _debtGuest;
	bool _phoneError;
	const long TicketTipWindowMs = 60_000;
	/// <summary>
	/// Static, so every PaymentView instance shares the value.
	/// </summary>
	static (PosTicketTip T, long At)? _ticketTip;

	/// <summary>
	/// Private; instances are created only by Attach, and any text change in the cash, contact or
	/// tip box triggers RenderLive.
	/// </summary>
	PaymentView(PosShell shell, PosCheckout checkout)
	{
		_shell = shell; _checkout = checkout; _host = checkout.Host;
		MoneyUx.AmountField(_cash);
		_receiptContact = Input(Id("pos-receipt-contact-input"), ReceiptT.ContactLabel, "", false, false);
		_cash.TextChanged += (_, _) => RenderLive();
		_receiptContact.TextChanged += (_, _) => RenderLive();
		_customTip.TextChanged += (_, _) => RenderLive();
		PreviewKeyDown += OnPayKey;
		_gcCode = Input(Id("payment-giftcard-code"), PosAppStrings.StoredValueGcCodePlaceholder, "", false, false);
		_gcAmount = MoneyUx.AmountField(Input(Id("payment-giftcard-amount"), PosAppStrings.StoredValueGcAmountLabel, "", false, true));
		_corpCode = Input(Id("payment-corporate-code"), PosAppStrings.StoredValueCorpCodePlaceholder, "", false, false);
		_corpAmount = MoneyUx.AmountField(Input(Id("payment-corporate-amount"), PosAppStrings.StoredValueCorpAmountLabel, "", false, true));
		_debtSearch = Input(Id("payment-debt-search"), PosAppStrings.StoredValueDebtSearchPlaceholder, "", false, false);
		_debtPhone = Input(Id("payment-debt-new-phone"), PosAppStrings.StoredValueDebtPhonePlaceholder, "", false, false);
		_debtName = Input(Id("payment-debt-new-name"), PosAppStrings.StoredValueDebtNamePlaceholder, "", false, false);
		WireStoredValueInputs(); Content = _frame;
		Loaded += (_, _) =>
		{
			// Removing each handler before adding it keeps a single subscription when Loaded fires
			// again for the same instance.
			_checkout.Session.Monitor.DetailChanged -= OnDetail; _checkout.Session.Monitor.DetailChanged += OnDetail;
			_checkout.Models.Shift.State.Changed -= OnShift; _checkout.Models.Shift.State.Changed += OnShift;
		};
	}

	public static void Attach(PosShell shell, PosCheckout checkout)
	{
		// Captured by the handler below, it tracks the single sheet this checkout has open.
		PaymentView? open = null;
		checkout.Host.State.Changed += _ => shell.Dispatcher.BeginInvoke(new Action(() =>
		{
			if (!checkout.Host.State.Value.Open)
			{
				if (open is not null)
				{
					// Clearing open before Close means the next open state builds a fresh sheet
					// instead of reusing the closed one.
					var closing = open;
					open = null;
					closing._closingByState = true;
					shell.Close(closing);
				}
				return;
			}
			// A new sheet is also built when the shell no longer shows the old one, for example
			// after the user closed it.
			if (open is null || !shell.IsOpen(open))
			{
				open = new PaymentView(shell, checkout);
				shell.Open(open, "payment", SheetPlacement.Right, 560);
			}
			open.Render();
			open.AutoNextIfDone();
		}));
	}

	// Автопереход: если в настройках включён «Следующий заказ после оплаты», экран
	// оплаты сам закрывается, а на главной вспыхивает «Оплачено».
	void AutoNextIfDone()
	{
		// Fires at most once per result, because RenderLive and RenderPass clear the flag only
		// while the form is editable.
		if (_autoNextFired) return;
		if (_host.State.Value is not { Progress: PaymentProgress.Done d } st) return;
		if (!PosAutoNext.ShouldClosePc(Session.Prefs.AutoNextAfterPay, d, _sale)) return;
		// Waits while a receipt contact is armed but no delivery has started yet.
		if (_armedContact is not null && _delivery is null) return;
		_autoNextFired = true;
		var flash = "✔ " + PosAppStrings.PosPaidSummary(
			Price(d.Total, st.ResultCurrency), MethodLabel(d.Method), Price(d.Tip, st.ResultCurrency));
		_host.CloseResult();
		Session.Flash.Value = flash;
	}

	PosAutoNextSale SaleSnapshot(PayingState p)
	{
		var change = 0d;
		if (_method == "cash")
			try { change = CashTender.Resolve(_cash.Text, Figures(p).Payable).Change; } catch (Exception) { change = 1; }
		return new(change, Session.Prefs.ServiceMode == PosServiceMode.Takeaway, !string.IsNullOrEmpty(p.Order.QrCode), p.Offline);
	}

	PosSession Session => _checkout.Session;

	void OnDetail(DetailUi _) => Dispatcher.BeginInvoke(new Action(Render));
	/// <summary>
	/// Reloads shifts only when the current shift id actually changes, and only while a payment is
	/// open.
	/// </summary>
	void OnShift(CashShiftUiState s) => Dispatcher.BeginInvoke(new Action(() =>
	{
		if (s.Current?.Id == _shiftKey) return;
		_shiftKey = s.Current?.Id;
		if (_host.State.Value.Paying is { } p) _ = LoadShiftsAsync(p.Order.LocationId);
	}));

	// Закрыть оплату во время приёма карты нельзя.
	public bool CanDismiss
	{
		get
		{
			var c = _host.State.Value;
			// A sheet with no payment can always close; otherwise card, gift card, corporate and
			// debt operations must all be idle.
			return c.Paying is null || (!_checkout.Models.Card.Flow.Busy && !c.GiftCard.Busy && !c.Corporate.Busy && !c.Debt.Busy);
		}
	}

	/// <summary>
	/// Runs the primary action captured at the last render; returns false when there is none.
	/// </summary>
	public bool OnEnter() { if (_primary is null) return false; _primary(); return true; }

	/// <summary>
	/// Back first dismisses a pending debt confirmation, then clears a chosen debt guest; otherwise
	/// it returns false.
	/// </summary>
	public bool OnBack()
	{
		var c = _host.State.Value;
		if (c.Paying is null) return false;
		if (c.Debt.Confirm != null) { _host.DebtConfirmDismiss(); return true; }
		if (_method == "debt" && _debtGuest is not null) { _debtGuest = null; Render(); return true; }
		return false;
	}

	public void OnClosed()
	{
		_checkout.Session.Monitor.DetailChanged -= OnDetail;
		_checkout.Models.Shift.State.Changed -= OnShift;
		// A paid order whose receipt has not yet gone out gets delivery on close unless the result
		// was offline; if nothing was paid, the contact armed for the order is disarmed.
		if (_paidOrder != null && _deliveryFor != _paidOrder && !_offlineResultSeen) StartDelivery(_paidOrder);
		else if (_paidOrder == null && _orderId is { } orderId) Session.ReceiptContact.Disarm(orderId);
		if (_closingByState) return;  // результат уже закрыт машиной состояний
		// Otherwise it dismisses an unfinished payment or closes a shown result.
		if (_host.State.Value.Paying is not null) _host.Dismiss();
		else if (_host.State.Value.Progress is not null) _host.CloseResult();
	}

	void RequestClose() { if (CanDismiss) _shell.Close(this); }

	void ResetForm()
	{
		_method = "cash"; _tipPercent = 0; _customTip.Text = ""; _cash.Text = ""; _submitted = false;
		ResetStoredValueInputs();
		ResetMixedInputs();
		// Applied after the reset, so it can set the tip again.
		ApplyTicketTip();
	}

	async Task LoadShiftsAsync(string? locationId)
	{
		// Any failure other than cancellation gives an empty shift list and a warning;
		// cancellation propagates, so no shift is picked.
		try { _shifts = await _host.LoadOpenShiftsAsync(locationId); }
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			_shifts = [];
			Session.Log.Warn("checkout", "открытые смены точки", ex);
		}
		_shiftId = CheckoutLogic.InitialShift(_shifts, Session.Me.Value?.Sub);
		Render();
	}

	/// <summary>
	/// A nested call only sets _renderAgain; the loop then runs up to three passes. For example, a
	/// handler that calls Render during pass 1 causes pass 2; a request made during pass 3 is
	/// dropped.
	/// </summary>
	void Render()
	{
		if (_building) { _renderAgain = true; return; }
		_building = true;
		try
		{
			for (var pass = 0; pass < 3; pass++)
			{
				_renderAgain = false;
				RenderPass();
				if (!_renderAgain) return;
			}
		}
		finally { _building = false; }
	}

	void RenderLive()
	{
		if (_building) return;
		var s = _host.State.Value;
		// Without an editable form, or with a result showing, only a full render makes sense.
		if (s.Paying is not { } p || s.Progress is not null) { Render(); return; }
		var hadFocus = IsKeyboardFocusWithin;
		_building = true;
		bool updated;
		try
		{
			_sale = SaleSnapshot(p);
			_autoNextFired = false;
			// The key holds no field text, so ordinary typing keeps the key and only the slots
			// rebuild.
			updated = _live.Update(StructureKey(s, p));
			if (updated)
			{
				ArmReceiptContact();
				_primary = _primaryOf?.Invoke();
			}
		}
		finally { _building = false; }
		// When _live cannot update in place, the whole sheet is rebuilt.
		if (!updated) { Render(); return; }
		// Brings focus back into the sheet if the update took it away.
		if (hadFocus)
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				if (!IsKeyboardFocusWithin && IsVisible) MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
			}));
	}

	/// <summary>
	/// Lists every value that decides the form's layout; a change in any of them forces a full
	/// render instead of a slot update.
	/// </summary>
	LiveKey StructureKey(CheckoutUi s, PayingState p)
	{
		var screen = _checkout.Session.Controller.ViewFor(p.Order.LocationId)?.Screen ?? PosScreenView.None;
		return LiveKey.Of(new object?[]
		{
			s, _orderId, _sheetKey, _method, _tipPercent, _submitted, _shifts, _shiftId, _debtGuest, _contactCaps,
			screen.Shows("tips"), screen.Shows("quickCash"), _host.CardTerminalLabel(), _host.CardTerminalState(),
			_host.CorporateAvailable(), _host.CorporateApplied(), ReceiptContactShown(p.Order.LocationId),
			_shell.Window.AppTheme.Touch, _opts,
		});
	}

	/// <summary>
	/// Returns an empty border whose child _live replaces through the setter whenever that slot is
	/// rebuilt.
	/// </summary>
	Border Slot(Func<object> key, Func<UIElement> build)
	{
		var host = new Border();
		_live.Slot(key, build, e => host.Child = e);
		return host;
	}

	/// <summary>
	/// Writes content and enabled state only when they differ, and keeps the automation name
	/// matched to the label.
	/// </summary>
	static void SetButton(Button b, string label, bool enabled)
	{
		if (!Equals(b.Content, label))
		{
			b.Content = label;
			AutomationProperties.SetName(b, label);
		}
		if (b.IsEnabled != enabled) b.IsEnabled = enabled;
	}

	void RenderPass()
	{
		var s = _host.State.Value;
		if (s.Paying is { } live && s.Progress is null)
		{
			_sale = SaleSnapshot(live);
			_autoNextFired = false;
		}
		// A new order id resets all per-order state before anything else reads it.
		if (s.Paying is { } p && p.Order.OrderId != _orderId)
		{
			_orderId = p.Order.OrderId;
			_orderLocationId = p.Order.LocationId;
			_paperOrder = p.Order;
			_sheetKey = s.SheetKey;
			_appliedCards = 0;
			_corpApplied = false;
			_shifts = null;
			_shiftId = "";
			_shiftKey = _checkout.Models.Shift.State.Value.Current?.Id;
			ResetForm();
			ResetReceiptContact(p.Order.LocationId);
			ResetPayOptions(p.Order.LocationId);
			var preferred = _checkout.TakePreferredMethod();
			// A preferred method is ignored offline; choosing debt also starts the host's debt
			// lookup.
			if (preferred != null && !p.Offline)
			{
				_method = preferred;
				if (preferred == "debt") _host.DebtOpenAsync();
			}
			_ = LoadShiftsAsync(p.Order.LocationId);
			if (_method == "cash") FocusCash();
		}
		if (s.SheetKey != _sheetKey) { _sheetKey = s.SheetKey; ResetForm(); }
		if (s.GiftCard.Applied.Count != _appliedCards)
		{
			_appliedCards = s.GiftCard.Applied.Count;
			// Once a gift card is applied, the method drops back to cash.
			if (_appliedCards > 0 && _method == "giftcard") _method = "cash";
		}
		var corp = s.Paying is not null && _host.CorporateApplied() is not null;
		if (corp != _corpApplied)
		{
			_corpApplied = corp;
			if (corp && _method == "corporate") _method = "cash";
		}
		_offlineResultSeen = s.ResultOffline;
		if (s.Progress is PaymentProgress.Done done && _orderId is { } paid)
		{
			_paidOrder = paid;
			// Delivery starts once a fiscal text exists, and only once per order.
			if (done.FiscalText != null && _deliveryFor != paid) StartDelivery(paid);
		}
		else if (s.Paying is not null && s.Progress is null) ArmReceiptContact();

		// Focus and caret are captured before the content is replaced, because the old controls
		// leave the tree.
		var focused = Keyboard.FocusedElement as TextBox;
		var caret = focused?.CaretIndex ?? 0;
		var hadFocus = IsKeyboardFocusWithin;
		_primary = null;
		_primaryOf = null;
		_footer = null;
		UIElement body;
		if (s.Progress is { } progress)
		{
			_live.Invalidate();
			body = Result(progress, s.ResultCurrency, s.ResultChange);
		}
		else if (s.Paying is { } paying && s.FiscalFirst is { } pending && pending.OrderId == paying.Order.OrderId)
		{
			_live.Invalidate();
			body = FiscalFirstPanel(s, paying, pending);
		}
		else if (s.Paying is { } form)
		{
			// Begin and Seal wrap Form so the slots it creates are tied to the current structure
			// key.
			_live.Begin();
			body = Form(s, form);
			_live.Seal(StructureKey(s, form));
			_primary = _primaryOf?.Invoke();
		}
		else
		{
			_live.Invalidate();
			body = new StackPanel();
		}
		_frame.Content = PosSheet.Frame(PosAppStrings.PosPayment, body, RequestClose, null, _footer, null, null, true, true);
		QuickConfirmAfterRender();
		// A focused TextBox still in the sheet regains focus and its caret, clamped to its current
		// text length.
		if (focused != null && IsInside(focused))
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				focused.Focus();
				focused.CaretIndex = Math.Min(caret, focused.Text.Length);
			}));
			return;
		}
		if (hadFocus)
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				if (!IsKeyboardFocusWithin && IsVisible) MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
			}));
	}

	bool IsInside(DependencyObject d)
	{
		// Walks logical parents, falling back to visual ones, until it reaches this control or the
		// root.
		for (var node = d; node != null; node = LogicalTreeHelper.GetParent(node) ?? VisualTreeHelper.GetParent(node))
			if (ReferenceEquals(node, this)) return true;
		return false;
	}

	/// <summary>
	/// Unhooks an element from a panel, content control or decorator parent so it can be placed
	/// elsewhere; any other parent is left as is.
	/// </summary>
	static void Detach(FrameworkElement e)
	{
		switch (e.Parent)
		{
			case Panel panel: panel.Children.Remove(e); break;
			case ContentControl owner: owner.Content = null; break;
			case Decorator decorator: decorator.Child = null; break;
		}
	}

	/// <summary>
	/// Unknown method codes are shown as given; mixed and other share one split-payment label.
	/// </summary>
	static string MethodLabel(string m) => m switch
	{
		"cash" => PosAppStrings.PosPaymentCash,
		"card" => PosAppStrings.PosPaymentCard,
		"online" => PosAppStrings.PosPaymentOnline,
		"giftcard" => PosAppStrings.StoredValueGcPayMethod,
		"debt" => PosAppStrings.StoredValueDebtPayMethod,
		"corporate" => PosAppStrings.StoredValueCorpPayMethod,
		"mixed" or "other" => PosMixedTexts.ForLocale(GarvoraLanguage.Current).SplitPayment,
		_ => m,
	};

	PaySheetFigures BaseFigures(PayingState p) =>
		CheckoutLogic.Figures(_host.Quote, p.Order.TotalAmount, p.CashDiscountPercent,
			_method == "mixed" ? "other" : PriceMethod(p), _tipPercent, _customTip.Text);

	PaySheetFigures Figures(PayingState p)
	{
		var figures = BaseFigures(p);
		// The pay options then adjust only the payable amount of the base figures.
		return figures with { Payable = CheckoutPayOptions.Payable(OptCtx(p), _opts, figures.Payable) };
	}
}
