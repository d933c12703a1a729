/*
 * Connects hotel folio sheets and configurable keypad bindings to the order-taking screen. For
 * folios, it opens a bar pre-authorisation sheet and a folio settle sheet. It also runs the settle
 * against the open cash shift and applies the result locally. A room-charge slip button can be
 * added under a folio. On the keypad side, it lazily loads bindings from a JSON file under the
 * session data root. Keystrokes and HID scanner macros are matched against those bindings and
 * dispatched to existing screen actions, including a discount path that may ask for approval. It
 * also registers the keypad and kitchen command handlers.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Hotel;
using DravaTra.Money;
using DravaTra.OrderKitchen;
using DravaTra.OrderLifecycle;
using DravaTra.Service;
using DravaTra.Service.Keypad;
using DravaTra.Taking;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Garvora.Scan;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Does nothing unless both a location and a ticket folio exist. The view data re-reads the
    /// folio by id from Hotel on each call, so the sheet always sees current folio state rather
    /// than the snapshot taken here.
    /// </summary>
    private void OpenBarPreauth()
    {
        if (_ui.Location is not { } loc || TicketFolio() is not { } folio) return;
        var texts = BarPreauthTexts.ForLocale(Session.Locale);
        // A terminal reference is built only when a card terminal model value exists. Its device
        // id comes from the folio's active hold when there is one.
        var borrowed = _shell.Models.Card.Terminal.Value;
        var hasHold = BarPreauth.ActiveTerminalHold(folio);
        var terminal = borrowed is null ? null : new HoldTerminalRef(
            hasHold?.DeviceId ?? "", PosCardModel.Label(borrowed), borrowed.Vendor ?? PosCardModel.Label(borrowed));
        // The folio's own currency wins, falling back to the screen currency, and is upper-cased,
        // so "eur" becomes "EUR".
        var currency = (string.IsNullOrEmpty(folio.Currency) ? _ui.Currency : folio.Currency).ToUpperInvariant();
        // The view is declared before the reload lambda so the lambda can capture it. The
        // null-conditional skips Reload until the view is assigned, and BeginInvoke runs the
        // reload through this control's Dispatcher.
        BarPreauthView? view = null;
        Action reload = () => Dispatcher.BeginInvoke(() => view?.Reload());
        Hotel.Changed += reload;
        // MoneyMinor divides minor units by 100 before formatting, so 1250 shows as 12.50 in the
        // folio currency.
        BarPreauthViewData data = new(texts, loc.Id, folio.Id, currency,
            Folio: () => Hotel.FoliosAt(loc.Id).FirstOrDefault(x => x.Id == folio.Id),
            Terminal: terminal,
            Bridge: Hotel.Bridge, Journal: Hotel.Journal,
            By: OperatorSub,
            MoneyMinor: m => Ux.Price(m / 100.0, currency),
            Notify: msg => Dispatcher.BeginInvoke(() => Session.ShowFlash(msg)),
            Save: (id, holdRec) => Hotel.SaveHoldAsync(loc, id, holdRec, OperatorSub, Session.Life))
        {
            // A settle action is offered only when FolioSettleOf returns a label. Running it
            // closes this sheet first, then opens the settle sheet without awaiting it.
            Settle = FolioSettleOf(loc, folio) is var (settleLabel, stayPay)
                ? (settleLabel, () =>
                {
                    _shell.Close(view!);
                    _ = OpenFolioSettleAsync(loc, folio);
                })
                : null
        };
        view = new BarPreauthView(data, close: () => _shell.Close(view!));
        // Unsubscribing on Closed stops Hotel.Changed from reloading a sheet that is no longer
        // shown.
        view.Closed += () => Hotel.Changed -= reload;
        _shell.Open(view, "bar-preauth", SheetPlacement.Right, 520);
    }

    /// <summary>
    /// Returns null for locations whose country is RU, compared case-insensitively, so no settle
    /// action appears there. A ClosedFolio gate gives the close label with StayPay false, and every
    /// other gate gives the stay-pay label with StayPay true. It uses the cached Hotel.Occupants,
    /// whereas OpenFolioSettleAsync fetches occupants fresh.
    /// </summary>
    private (string Label, bool StayPay)? FolioSettleOf(LocationInfo loc, PosFolio folio)
    {
        if (string.Equals(loc.Country, "RU", StringComparison.OrdinalIgnoreCase)) return null;
        var texts = FolioSettleTexts.ForLocale(Session.Locale);
        var stay = FolioSettle.StayGate(folio, Hotel.FoliosAt(loc.Id), Hotel.Occupants);
        return stay == FolioStay.ClosedFolio
            ? ($"💰 {texts.FolioClose}", false)
            : ($"💰 {texts.FolioStayPay}", true);
    }

    private async Task OpenFolioSettleAsync(LocationInfo loc, PosFolio folio)
    {
        // Occupants are awaited fresh, so the stay gate shown in the sheet can differ from the one
        // that chose the button label.
        var occ = await Hotel.OccupantsAsync(loc.Id, Session.Life);
        var stay = FolioSettle.StayGate(folio, Hotel.FoliosAt(loc.Id), occ);
        var currency = string.IsNullOrEmpty(folio.Currency) ? _ui.Currency : folio.Currency;
        var hold = BarPreauth.ActiveTerminalHold(folio);
        FolioSettleView? view = null;
        Action reload = () => Dispatcher.BeginInvoke(() => view?.Reload());
        Hotel.Changed += reload;
        view = new FolioSettleView(new FolioSettleViewData(
                FolioSettleTexts.ForLocale(Session.Locale),
                Folio: () => Hotel.FoliosAt(loc.Id).FirstOrDefault(x => x.Id == folio.Id) ?? folio,
                Stay: stay,
                RoomName: string.IsNullOrEmpty(folio.RoomId) ? null : Hotel.RoomName(folio.RoomId),
                Money: a => Ux.Price(a, currency),
                Run: plan => RunFolioSettleAsync(loc, folio.Id, plan))
            { HoldBadge = hold is null ? null : BarPreauthTexts.ForLocale(Session.Locale).SettleBadge
                .Replace("{hold}", Ux.Price(hold.AmountMinor / 100.0, currency), StringComparison.Ordinal) },
            close: () => _shell.Close(view!));
        _shell.Open(view, "folio-settle", SheetPlacement.Right, 520);
        // Here the Hotel.Changed handler is removed on Unloaded rather than on a Closed event.
        view.Unloaded += (_, _) => Hotel.Changed -= reload;
    }

    /// <summary>
    /// Returns null after showing a flash on each failure path: a missing folio, no open shift, a
    /// runner exception, an exceeded hold, a refused capture or a failed receipt. Otherwise it
    /// applies the payments locally and returns a summary for the sheet.
    /// </summary>
    private async Task<FolioSettleDone?> RunFolioSettleAsync(LocationInfo loc, string folioId, FolioSettlePlan plan)
    {
        var t = FolioSettleTexts.ForLocale(Session.Locale);
        var bt = BarPreauthTexts.ForLocale(Session.Locale);
        var f = Hotel.FoliosAt(loc.Id).FirstOrDefault(x => x.Id == folioId);
        if (f is null) { Session.ShowFlash(t.FolioSettleError); return null; }
        CashShiftRecord? shift = null;
        // Shift lookup errors other than cancellation are logged and treated as having no shift.
        // Cancellation propagates to the caller.
        try { shift = await Ctl.CurrentShiftAsync(loc.Id, Session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            CoreLogExtensions.Warn(Session.Log, "hotel", "смена для расчёта по счёту", ex);
            shift = null;
        }
        if (shift is null || !shift.IsOpen) { Session.ShowFlash(t.ShiftRequired); return null; }
        var currency = string.IsNullOrEmpty(f.Currency) ? _ui.Currency : f.Currency;
        string ShowMinor(long minor) => Ux.Price(minor / 100.0, currency);
        // Captured by the receipt callback so the receipt number can be returned at the end.
        DravaTra.Money.GiftReceipt.PosReceiptResult? receipt = null;
        // The runner gets a receipt recorder, a folio update writer, a hold saver, a UTC clock,
        // the shift id and the currency. It decides which of them to call.
        FolioSettleDeps deps = new(Hotel.Bridge,
            async (p, ct) =>
            {
                // The tendered set is the plan's tenders; the receipt records them on the open shift.
                // The receipt is captured in the outer variable so its number can be returned at
                // the end. It stays null if the runner never asks for a receipt.
                receipt = await Ctl.RecordFolioSettleReceiptAsync(loc.Id, shift.Id, p,
                    string.IsNullOrEmpty(f.Label) ? t.FolioSettleTitle : f.Label,
                    _shell.Models.Operator.BuildAudit(null), ct);
                // A refused receipt yields a failed outcome with no receipt id. Otherwise the id
                // and pending flag are passed back to the runner.
                return receipt.Refused
                    ? new FolioReceiptOutcome(false, null, false)
                    : new FolioReceiptOutcome(true, receipt.Receipt?.Id, receipt.ReceiptPending);
            },
            (json, ct) => Hotel.WriteFolioUpdateAsync(loc, f.Id, json, ct),
            (hold, ct) => Hotel.SaveHoldAsync(loc, f.Id, hold, OperatorSub, ct),
            () => DateTimeOffset.UtcNow,
            shift.Id, currency);
        FolioSettleResult r;
        // Runner exceptions other than cancellation are logged and shown as a generic settle
        // error.
        try { r = await FolioSettleRun.RunAsync(f, plan, deps, Session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Error("hotel", "расчёт по счёту", ex);
            Session.ShowFlash(t.FolioSettleError);
            return null;
        }
        // Shows the requested amount against the hold amount, both formatted from minor units.
        if (r.Status == FolioSettleStatus.Exceeds && r.HoldPlan is HoldSettlePlan.Exceeds over)
        {
            Session.ShowFlash(bt.SettleExceeds
                .Replace("{amount}", ShowMinor(over.AmountMinor), StringComparison.Ordinal)
                .Replace("{hold}", ShowMinor(over.Hold.AmountMinor), StringComparison.Ordinal));
            return null;
        }
        if (r.Status == FolioSettleStatus.CaptureRefused)
        {
            // A Refused capture appends its reason and trims, so an empty reason leaves just the
            // label. Unknown gets its own text, and any other capture result is reported as
            // unavailable.
            Session.ShowFlash(r.Capture switch
            {
                CaptureHoldResult.Refused x => $"{bt.SettleCaptureRefused} {x.Reason}".Trim(),
                CaptureHoldResult.Unknown => bt.SettleCaptureUnknown,
                _ => bt.SettleCaptureUnavailable
            });
            return null;
        }
        if (r.Status == FolioSettleStatus.ReceiptFailed)
        {
            Session.ShowFlash(t.FolioReceiptFailed);
            return null;
        }
        // A successful capture is announced but does not stop the flow; local application
        // continues below.
        if (r.Capture is CaptureHoldResult.Captured cap)
            Session.ShowFlash(bt.SettleCaptured
                .Replace("{amount}", ShowMinor(cap.AmountMinor), StringComparison.Ordinal));

        // Null payments are applied as an empty list. The settle time is stamped in UTC.
        Hotel.ApplySettle(loc.Id, f, plan.Op, r.Payments ?? [], BarPreauth.IsoNow(DateTimeOffset.UtcNow));
        // The folio is forgotten only for a full settle, not PayOnly, and only when it is the
        // folio currently on the ticket.
        if (!plan.PayOnly && _ui.FolioId == f.Id) Ctl.ForgetFolio(f.Id);
        // Reported as saved offline when the result was not delivered, the receipt is pending, or
        // the cloud is unreachable.
        var saved = !r.Delivered || r.Receipt?.Pending == true || !Session.CloudReachable();
        Session.ShowFlash(saved ? t.SavedOffline : plan.PayOnly ? t.FolioStayPaid : t.FolioSettled);
        // A null Released means no release was attempted, so no message is shown.
        if (r.Released == true) Session.ShowFlash(bt.SettleReleased);
        else if (r.Released == false) Session.ShowFlash($"{bt.SettleReleaseFailed} {r.ReleaseError}".Trim());
        // The balance is made positive and converted from minor units, so -4550 gives 45.5.
        var total = Math.Abs(plan.BalanceMinor / 100.0);
        return new FolioSettleDone(total, plan.Change,
            plan.Tenders.Count == 1 ? plan.Tenders[0].Method : "other",
            receipt?.Receipt is { Number: > 0 } p ? "#" + p.Number : null, plan.PayOnly);
    }

    private Func<PosFolio, double, UIElement?> RoomChargeSlipButton(LocationInfo loc)
    {
        // The slip setting is checked each time the factory is called. When it is off, the factory
        // returns null and no button is shown.
        return (f, rest) =>
        {
            if (!PosPaperDocs.RoomChargeSlipOn(Session, loc.Id)) return null;
            // The slip input is captured when the row is built, not when the button is clicked.
            var input = RoomChargeSlipInputOf(loc, f, rest);
            var btn = Ux.Button("🧾 " + FolioSettleTexts.ForLocale(Session.Locale).RoomChargeSlip,
                "pos-room-charge-slip-print", () => _ = PosPaperDocs.RoomChargeSlipAsync(Session, loc, input));
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 8, 0, 0)
            };
            AutomationProperties.SetAutomationId(row, "pos-room-charge-slip");
            row.Children.Add(btn);
            return row;
        };
    }

    private RoomChargeSlipInput RoomChargeSlipInputOf(LocationInfo loc, PosFolio f, double rest)
    {
        // With a target order in draft mode, saved and draft lines are combined. With a target
        // order only, saved lines are used. Without one, the current lines are used.
        var lines = _ui.TargetOrder != null
            ? (_ui.DraftMode ? _ui.SavedLines.Concat(_ui.Lines) : _ui.SavedLines)
            : _ui.Lines;
        var items = lines.Select(l => new RoomChargeSlipItem(l.Name, l.Quantity, l.LineTotal)).ToList();
        var room = string.IsNullOrEmpty(f.RoomId) ? "" : Hotel.RoomName(f.RoomId);
        // Uses the screen currency, falling back to the location currency. The order number is set
        // only when it is positive.
        return new RoomChargeSlipInput(f, room, rest,
            string.IsNullOrEmpty(_ui.Currency) ? loc.Currency : _ui.Currency, items)
        {
            HotelName = loc.DisplayName,
            OrderNumber = _ui.TargetOrder is { OrderNumber: > 0 } o ? "#" + o.OrderNumber : null
        };
    }

    private Task AutoRoomChargeSlipAsync(LocationInfo loc, RoomChargeSlipInput input, string orderId)
        => PosPaperDocs.AutoRoomChargeSlipAsync(Session, loc, input, orderId);

    private PosKeypadTexts Kp => PosKeypadTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Created on first access and kept for the view's lifetime.
    /// </summary>
    internal PosKeypadStore KeypadStore =>
        _keypadStore ??= new PosKeypadStore(Path.Combine(Session.DataRoot, "keypad-bindings.json"));

    /// <summary>
    /// Built from the store's bindings on first use. KeypadChanged clears it, so the next access
    /// reloads bindings after an edit.
    /// </summary>
    private PosKeypadMatcher KeypadMatcher =>
        _keypadMatcher ??= new PosKeypadMatcher(KeypadStore.Load());

    internal IReadOnlyList<CdnCategory> KeypadCategories => _ui.Categories;

    internal void KeypadChanged() => _keypadMatcher = null;

    /// <summary>
    /// Marks the context as the keypad screen. The hint blocks the "keypad" command for operators
    /// without the hall admin right.
    /// </summary>
    private PosCommandHandler KeypadCommands() => new(
        c => c.With("keypad.screen", true),
        KeypadLabel, KeypadRun,
        id => id == "keypad" && !Session.CanHallAdmin ? Kp.NeedRight : null);

    private string? KeypadLabel(string id) => id == "keypad" ? $"⌨ {Kp.Title}" : null;

    /// <summary>
    /// Claims only the "keypad" id. The ticket sheet is closed before the setup sheet opens.
    /// </summary>
    private bool KeypadRun(string id)
    {
        if (id != "keypad") return false;
        CloseTicketSheet();
        _shell.Open(new KeypadSetupView(_shell, this), "pos-keypad", SheetPlacement.Right, 600);
        return true;
    }

    /// <summary>
    /// Returns true when the key was consumed. It is ignored when no bindings exist or when focus
    /// is in a key field. Auto-repeat of a bound key is consumed without running the action again,
    /// so holding a key acts once.
    /// </summary>
    private bool KeypadKey(KeyEventArgs e)
    {
        var m = KeypadMatcher;
        if (m.IsEmpty || FieldOf(Keyboard.FocusedElement) != PosKeyField.None)
            return false;
        if (StrokeOf(e) is not { } stroke || m.Key(stroke) is not { } b) return false;
        if (e.IsRepeat) return true;
        _qtyEntry.Reset();
        // A printable bound key clears any partly typed code so it is not treated as input.
        if (DravaTra.Service.Keypad.PosKeypadCodes.IsPrintable(stroke.Code)) ForgetTypedCode();
        RunKeypad(b);
        return true;
    }

    internal static DravaTra.Service.Keypad.KeypadStroke? StrokeOf(KeyEventArgs e)
    {
        // For Alt combinations WPF reports Key.System, and under IME it reports ImeProcessed, so
        // the real key is taken from SystemKey or ImeProcessedKey.
        var key = e.Key == Key.System ? e.SystemKey
            : e.Key == Key.ImeProcessed ? e.ImeProcessedKey
            : e.Key;
        // Unknown key names and lone modifier keys produce no stroke. Modifier flags are read from
        // the current keyboard state.
        if (DravaTra.Service.Keypad.PosKeypadCodes.FromKeyName(key.ToString()) is not { } code
            || DravaTra.Service.Keypad.PosKeypadCodes.IsModifier(code)) return null;
        var mods = Keyboard.Modifiers;
        return new DravaTra.Service.Keypad.KeypadStroke(
            code, mods.HasFlag(ModifierKeys.Control), mods.HasFlag(ModifierKeys.Alt),
            mods.HasFlag(ModifierKeys.Shift), mods.HasFlag(ModifierKeys.Windows));
    }

    private bool KeypadMacro(ScanEvent e)
    {
        // Only HID scans with timing data are matched, and only when no sheet is open and macros
        // exist. The maximum gap between scanned characters is passed to the matcher.
        if (!_shell.HasSheets && e.Via == "hid" && e.HidTiming is { } t
            && KeypadMatcher is { HasMacros: true } m
            && m.Macro(e.Raw, t.MaxGapMs, 50) is { } b)
        {
            _qtyEntry.Reset();
            RunKeypad(b);
            return true;
        }
        return false;
    }

    private void RunKeypad(DravaTra.Service.Keypad.KeypadBinding b)
    {
        // Bindings that cannot run show an "unavailable" flash. Unknown action ids fall through
        // the switch and do nothing.
        if (!DravaTra.Service.Keypad.PosKeypad.Runs(b))
        {
            Session.ShowFlash(Kp.Unavailable);
            return;
        }
        switch (b.ActionId)
        {
            case "dish.add":
                // Finds the dish by id across all categories. If no item matches, nothing happens.
                if (_ui.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == b.ActionArg) is { } dish)
                    TapItem(dish);
                break;
            case "search.focus": OpenSearch(); break;
            case "search.clear": _search.Text = ""; ApplyQuery(""); break;
            case "category.select": SelectCategory(b.ActionArg, false); break;
            case "payment.open": Run(PosHotkey.Payment); break;
            case "order.save": RunGated("parkTicket"); break;
            case "order.cancel": RunGated("clearTicket"); break;
            // Started without awaiting, so the key handler returns at once.
            case "discount.apply": _ = KeypadDiscountAsync(b.ActionArg); break;
            case "drawer.open": RunGated("cashDrawerOpen"); break;
            case "operator.switch": _shell.Models.Operator.OpenSwitch(); break;
            case "settings.hardware": _shell.OpenBridge(); break;
        }
    }

    /// <summary>
    /// Stops silently unless the discount command is enabled. A null argument is drafted as an
    /// empty percentage, and an undrafted rule also stops here.
    /// </summary>
    private async Task KeypadDiscountAsync(string arg)
    {
        if (DravaTra.Catalog.PosScreenCommands.State("discount", CommandContext()) is not { Enabled: true })
            return;
        var st = SaleTexts;
        PosCheckDiscountRule? picked = PosCheckDiscount.Draft("pct", arg ?? "", "", st.ReasonLabels);
        if (picked is null) return;
        var baseSum = _ui.CheckDiscountBase;
        var perms = Session.Operator.Value.Permissions;
        var sym = CurrencySymbol(_ui.Currency);
        ReceiptApproval? approval = null;
        // When approval is needed, a cancelled request aborts. A granted one stamps the approver
        // and ticket onto the rule before it is applied.
        if (PosCheckDiscount.NeedsApproval(perms, picked, baseSum))
        {
            approval = await _shell.Models.Operator.RequestApprovalAsync(
                ApprovalKind.Discount, PosCheckDiscount.Detail(picked, sym), RemoteApprovalTicket.CheckDiscount(picked, baseSum));
            if (approval is null) return;
            picked = picked with { ApprovalBySub = approval.BySub, ApprovalTicket = approval.Ticket, ApprovedByName = approval.ByName };
        }
        var denial = await Ctl.ApplyCheckDiscountAsync(picked);
        // A denial message from the controller is shown, and no risk entry is recorded.
        if (denial != null) { Session.ShowFlash(denial); return; }
        // The risk entry is recorded only when a location is set. The order number is formatted
        // invariantly and only when it is positive.
        if (_ui.Location is { } loc)
            Ctl.RecordRisk("manual_discount", loc.Id, PosCheckDiscount.Damage(picked, baseSum),
                PosCheckDiscount.Detail(picked, sym),
                _ui.TargetOrder?.OrderId, _ui.TargetOrder is { OrderNumber: > 0 } o
                    ? o.OrderNumber.ToString(CultureInfo.InvariantCulture) : null,
                approval: TakingApprovals.ToTaking(approval));
    }

    private PosKitchenTexts Kit => PosKitchenTexts.ForLocale(Session.Locale);

    private PosCommandHandler KitchenCommands() => new(
        KitchenFacts, KitchenLabel, KitchenRun, KitchenHint);

    /// <summary>
    /// Marks the context as the kitchen screen. Kitchen facts are added from the UI state, the
    /// kitchen setup and whether a combo target exists.
    /// </summary>
    private PosCommandContext KitchenFacts(PosCommandContext c) =>
        PosKitchenCommands.WithFacts(c.With("kitchen.screen", true), _ui, KitchenSetup(), ComboTarget() != null);
}
