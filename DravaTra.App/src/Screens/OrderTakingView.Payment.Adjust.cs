/*
 * Lets the order-taking screen adjust a paid sale's payment method and runs its PC command
 * buttons. An adjust starts from a receipts-journal row in PaymentAdjustAsync. That method checks
 * the store setting, the country and the network, loads the canonical order from the host-supplied
 * source and, for Russia, probes the fiscal device and reads the stored receipt. It then builds a
 * dialog whose local functions share the mutable from, to, code and marked values and re-run
 * PosPaymentAdjust.Evaluate on every change. Once the dialog is confirmed, it may ask for a PIN
 * approval, build a fiscal correction pair and save a debt before handing off to
 * RunPaymentAdjustAsync. The PC commands share the _itemInfoArmed flag with the tap handler and
 * banner, and the drawer command loops its reason dialog until the input is valid.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.PaymentAdjust;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // The adjust texts for the session locale, selected on each read.
    private PosPaymentAdjustTexts AdjustTexts =>
        PosPaymentAdjustTexts.ForLocale(Session.Locale);

    // Payment-adjust is gated solely on the store-level setting plus the store country. The location
    // is the active order workspace's, else the session's current one.
    private LocationInfo? AdjustLocation => _ui.Location ?? Session.CurrentLocation;
    /// <summary>
    /// False when there is no location; otherwise the location's stored adjust setting and its
    /// country decide visibility.
    /// </summary>
    internal bool PaymentAdjustVisible =>
        AdjustLocation is { } adjustLoc && PosPaymentAdjust.Visible(Session.TakingSettings.PaymentAdjustOf(adjustLoc.Id), adjustLoc.Country);

    /// <summary>
    /// The four delegates supply context facts, labels, the run action and hints;
    /// "paymentAdjust.screen" is always set true, while "paymentAdjust.on" follows
    /// PaymentAdjustVisible.
    /// </summary>
    private PosCommandHandler PaymentAdjustCommands() => new(
        c => c.With("paymentAdjust.screen", true).With("paymentAdjust.on", PaymentAdjustVisible),
        id => PosPaymentAdjustCommands.Label(id, AdjustTexts),
        id =>
        {
            // Any other command id is not handled here and reports false.
            if (id != "paymentAdjust") return false;
            // The ticket sheet is closed before the shell switches to the receipts journal, where
            // the adjust is started from a selected row.
            CloseTicketSheet();
            _shell.OpenReceipts();
            return true;
        },
        id => PosPaymentAdjustCommands.Hint(id, AdjustTexts));

    // --- The receipts journal's own action ----------------------------------------------------------
    //
    // The journal enables "adjust payment" only for a sale attached to an order that is neither voided,
    // pending nor refunded.
    internal static bool PaymentAdjustRowAllowed(Receipt r, RefundState? refund) =>
        r.Type == "sale" && !string.IsNullOrWhiteSpace(r.OrderId) && r.Void is null && r.Pending != true &&
        (refund is null or RefundState.None);

    // Run the adjust from the selected journal row.
    internal void OpenPaymentAdjustFor(Receipt r) => _ = PaymentAdjustAsync(r);

    // Due debts at the current location.
    internal IReadOnlyList<PaymentAdjustDebt> PaymentAdjustDebtsHere() =>
        Ctl.PaymentAdjustDebts(AdjustLocation?.Id);

    // Resume one due debt with its stored attempt and approval.
    internal void ResumePaymentAdjust(PaymentAdjustDebt debt) =>
        _ = RunPaymentAdjustAsync(debt.LocationId, debt.ReceiptId, debt.OrderNumber, debt.ToAttempt(), debt.Approval, debt);

    // The canonical order source, supplied by the host. A missing source completes as null, which the
    // dialog reports as a load error.
    internal Func<string, CancellationToken, Task<JsonObject?>>? AdjustOrderSource { get; set; }

    internal Func<string, JsonObject?, CancellationToken, Task<bool>>? AdjustSignalSink { get; set; }

    // The operator's PaymentAdjust capability: the operator's own permissions, else the signed-in
    // user's role permissions when no operator is set.
    private AdjustOperator PaymentAdjustOperator()
    {
        // Operator permissions win when present. Role-derived permissions are used only when no
        // operator is set and the signed-in user has a non-empty role; otherwise the permission
        // set is null.
        var ui = Session.Operator.Value;
        var perm = ui.Permissions
            ?? (ui.Operator is null && Session.Me.Value?.Role is { Length: > 0 } r ? PosPermissions.Of(r, Session.Permissions) : null);
        // The subject is the operator's, falling back to the signed-in user's, and may end up
        // null.
        return Ctl.PaymentAdjustOperatorOf(perm, ui.Operator?.Sub ?? Session.Me.Value?.Sub);
    }

    /// <summary>
    /// A timestamp without an offset is read as UTC, and an unparseable one falls back to now;
    /// either is shifted to local time before the day is taken, so a UTC time near midnight can
    /// land on the neighbouring local day.
    /// </summary>
    private static string AdjustDayOf(string iso) =>
        (DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : DateTimeOffset.Now).ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Runs fire-and-forget from OpenPaymentAdjustFor; every refusal ends with a flash message and
    /// a return, and nothing is written until the dialog is confirmed.
    /// </summary>
    private async Task PaymentAdjustAsync(Receipt receipt)
        {
            var t = AdjustTexts;
            // With no location or no order id it returns silently, with no flash.
            if (AdjustLocation is not { } loc || receipt.OrderId is not { Length: > 0 } orderId) return;

            // A receipt with a pending adjust resumes it instead of starting a second one.
            if (Ctl.PaymentAdjustDebts(loc.Id).FirstOrDefault(d => d.ReceiptId == receipt.Id) is { } existing)
            {
                // Resuming skips every check below; the stored attempt and approval are reused as
                // they are.
                ResumePaymentAdjust(existing);
                return;
            }

            var raw = Session.TakingSettings.PaymentAdjustRawOf(loc.Id);
            // The raw setting is normalized before use, so the checks here work on settings with
            // defaults applied.
            var settings = PosPaymentAdjust.Normalize(raw);
            // Trimmed and upper-cased so the "RU" comparison below matches regardless of case; a
            // null country becomes empty.
            var country = (loc.Country ?? "").Trim().ToUpperInvariant();
            if (!PosPaymentAdjust.Visible(settings, country))
            {
                // When the feature is enabled but still hidden, the country is given as the
                // reason; a missing refusal text falls back to the feature-off text.
                Session.ShowFlash(t.RefusalText(settings.Enabled ? "feature.country" : "feature.off") ?? t.RefusalFeatureOff);
                return;
            }
            // The online check comes before the "loading" flash and any remote call.
            if (!Session.Network.IsOnline()) { Session.ShowFlash(t.RefusalAdjustOffline); return; }
            Session.ShowFlash(t.Loading);

            // The entire canonical order card is needed on every adjust.
            var orderSource = AdjustOrderSource ?? (async (i, ct) => { await Task.CompletedTask; return null; });
            // The session lifetime token cancels the load.
            var canon = await orderSource(orderId, Session.Life);
            if (canon is null) { Session.ShowFlash(t.LoadError); return; }

            // Only Russia gets the fiscal probe and stored receipt details; everywhere else probe
            // and details stay null.
            var isRu = country == "RU";
            AdjustKktProbe? probe = null;
            var details = (Receipt?)null;
            if (isRu)
            {
                Session.ShowFlash(t.RuChecking);
                probe = await PosPaymentAdjustFiscalOps.ProbeAsync(Session.FiscalOps, loc.Id, Session.Life);
                // The stored fiscal receipt the correction pair is built from.
                using var history = await Session.Controller.OpenReceiptsHistoryAsync(loc.Id, Session.Life);
                // Details are null when history could not be opened or holds no such receipt; the
                // correction-pair step later refuses with the empty text in that case.
                details = history?.Details(receipt.Id);
            }

            // The order that decides the verdict is always the canonical order object, evaluated against
            // this workstation's open cash shift.
            var cashShift = _shell.Models.Shift.State.Value.Current;
            // Only an open shift contributes its id; a closed or absent shift passes null.
            var shiftId = cashShift is { IsOpen: true } c ? c.Id : (string?)null;
            // AdjustDayOf is passed in so the order's timestamps are turned into local calendar
            // days.
            var order = PosPaymentAdjust.OrderOf(canon, shiftId, AdjustDayOf);
            var sources = PosPaymentAdjust.Sources(order, country);
            // With no method that can be moved from, the adjust is refused before the dialog
            // opens.
            if (sources.Count == 0) { Session.ShowFlash(t.RefusalAdjustAmount); return; }
            var op = PaymentAdjustOperator();
            var money = _ui.Currency;
            var from = sources[0];
            // The first allowed target for the first source is preselected, or an empty string
            // when there is none.
            var to = PosPaymentAdjust.Targets(from, country).FirstOrDefault() ?? "";
            string? code = null;
            var marked = false; // cash-shift-owner confirmation (card→cash only).

            // These holders have their content swapped on every refresh; they are not focusable,
            // so keyboard focus goes to the buttons inside them.
            ContentControl refusal = new() { IsTabStop = false, Focusable = false };
            ContentControl fromHolder = new() { IsTabStop = false, Focusable = false };
            ContentControl toHolder = new() { IsTabStop = false, Focusable = false };
            ContentControl reasonHolder = new() { IsTabStop = false, Focusable = false };
            ContentControl markHolder = new() { IsTabStop = false, Focusable = false };
            var leftText = Ux.Caption("");
            var amount = Ux.Input(Ux.Id("pos-payment-adjust-amount"), t.Amount, "", false, true, 12);
            var reasonText = Ux.Input(Ux.Id("pos-payment-adjust-reason-text"), t.ReasonText, "", false, false, 200);
            GarvoraDialog? dlg = null;
            // Prefills the lesser of card portion and available backcash with at most two
            // decimals, e.g. card 12.5 and backcash 10 gives "10".
            amount.Text = Math.Min(order.CardPortion, order.BackcashAvailable).ToString("0.##", CultureInfo.InvariantCulture);

            // Built fresh on each call, so every evaluation sees the current order, settings,
            // operator and probe.
            PosPaymentAdjustFacts Facts() => new(order, settings, country, op, probe);

            // A comma is turned into a dot, so "3,50" parses as 3.5; unparseable text counts as 0.
            // Only the presence of reason text is passed on, not the text itself.
            PosPaymentAdjustDraft Input(AdjustApprover? approver) => new(from, to,
                double.TryParse(amount.Text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0,
                reasonText.Text.Trim().Length > 0, code, marked, approver);

            // Shows what remains in the source method after the move, e.g. 20 paid by card minus
            // an amount of 5 shows 15.
            void RefreshLeft() => leftText.Text = PosPaymentAdjustTexts.Fill(t.TenderLeft, "money",
                Ux.Price(order.ByMethod(PosPaymentAdjust.Medium(from)) - Input(null).Amount, money));

            // The verdict for the form's current state: the refusal is shown in place and the primary
            // action is enabled only while the verdict allows it.
            void Reval()
            {
                // The draft carries no approver, so the verdict may ask for a PIN; that counts as
                // allowed because the PIN is requested after the dialog closes.
                var verdict = PosPaymentAdjust.Evaluate(Facts(), Input(null));
                refusal.Content = verdict.Ok || verdict.NeedsPin ? null : AdjustRefusalBanner(verdict.Refusal, settings, probe);
                // dlg is still null during the first RefreshFrom, so early calls only update the
                // refusal banner.
                if (dlg is not null) dlg.IsPrimaryEnabled = verdict.Ok || verdict.NeedsPin;
            }

            // One button per key; the current key is drawn as Primary, and clicking it calls pick
            // with that key.
            UIElement Choices(string prefix, IEnumerable<string> keys, Func<string, string> label, string? current, Action<string> pick) =>
                Ux.Split(keys.Select(k => (UIElement)Ux.Button(label(k), Ux.Id(prefix + k), () => pick(k),
                    k == current ? ButtonKind.Primary : ButtonKind.Normal, true)).ToArray());

            // Picking a source rebuilds these buttons so the highlight moves, and then
            // re-evaluates.
            void RefreshFrom()
            {
                fromHolder.Content = Choices("pos-payment-adjust-from-", sources, t.MethodLabel, from,
                    k => { from = k; RefreshFrom(); Reval(); });
                var targets = PosPaymentAdjust.Targets(from, country);
                // A target that is not valid for the new source is replaced with the first valid
                // one, or with empty.
                if (!targets.Contains(to)) { to = targets.FirstOrDefault() ?? ""; }
                RefreshTo();
            }
            void RefreshTo()
            {
                // Both target and reason buttons are rebuilt here, which is why picking a reason
                // calls RefreshTo to move its highlight.
                toHolder.Content = Choices("pos-payment-adjust-to-", PosPaymentAdjust.Targets(from, country), t.MethodLabel, to,
                    k => { to = k; RefreshTo(); Reval(); });
                reasonHolder.Content = Choices("pos-payment-adjust-reason-", PosPaymentAdjust.ReasonCodes, t.ReasonLabel, code,
                    k => { code = k; RefreshTo(); Reval(); });
                // The shift-owner checkbox exists only for card to cash. The marked value survives
                // switching away, but the attempt only honours it for card to cash.
                if (from == "card" && to == "cash")
                {
                    var mark = new CheckBox { Content = t.MarkQuestion, IsChecked = marked };
                    mark.Click += (_, _) => { marked = mark.IsChecked == true; Reval(); };
                    markHolder.Content = mark;
                }
                else { markHolder.Content = null; }
                RefreshLeft();
            }

            // An amount change updates both the remaining text and the verdict; a reason-text
            // change only affects the verdict.
            amount.TextChanged += (_, _) => { RefreshLeft(); Reval(); };
            reasonText.TextChanged += (_, _) => Reval();
            var content = Ux.Column(8, Ux.Caption(t.Intro), Ux.Labeled(t.From, fromHolder), Ux.Labeled(t.To, toHolder),
                Ux.Labeled(t.Amount, amount), leftText, Ux.Labeled(t.Reason, reasonHolder),
                Ux.Labeled(t.ReasonText, reasonText), markHolder);
            if (order.Adjustments.Count > 0)
            {
                // Each past adjustment's amount is shown with its closed-shift reversal added,
                // with a missing reversal counted as 0.
                content.Children.Add(Ux.Group("pos-payment-adjust-history",
                    Ux.Caption(t.History + ": " + string.Join(", ", order.Adjustments.Select(a => t.AdjustRow(a.Kind, a.Method, a.Amount + DoubleNumberExtensions.ToNumber(PosPaymentAdjust.ClosedReversalAmount(order, a), 0), money, a.Session)))),
                    t.History));
            }
            // RU disclosure: the dialog states what is known about the fiscal device.
            if (isRu)
            {
                // No probe or an unreachable device gives the unreachable note; the "ffd_unknown"
                // note gets its own text; otherwise the correction-pair note is shown.
                var ruNote = probe is not { Reachable: true } ? t.RuUnreachable
                    : probe.Note == "ffd_unknown" ? t.RuFfdUnknown : t.RuPairNote;
                content.Children.Add(Ux.Group("pos-payment-adjust-ru-note", Ux.Caption(ruNote), null));
            }
            content.Children.Add(refusal);
            // Only a PIN wall is disclosed.
            if (!op.CanAdjustPayment || settings.PinAlways) { content.Children.Add(Ux.Caption(t.PinNote)); }
            // Must run before the dialog is built so the holders and remaining text are filled; it
            // cascades into RefreshTo and RefreshLeft.
            RefreshFrom();
            dlg = new GarvoraDialog
            {
                Title = "🔄 " + t.Title,
                Content = content,
                PrimaryText = t.Apply, SecondaryText = t.Cancel, IsPrimaryEnabled = false,
                PrimaryTestId = Ux.Id("pos-payment-adjust-apply"), SecondaryTestId = Ux.Id("pos-payment-adjust-cancel"),
            }.TestId("pos-payment-adjust-modal");
            // The dialog is created with the primary button disabled; this first Reval with dlg
            // assigned sets its real state.
            Reval();
            dlg.BeforePrimary = () =>
            {
                // Every validation is re-evaluated here; this gate, never the disabled primary button,
                // is the only safety.
                Reval();
                // The fresh verdict, not the earlier button state, decides whether the primary
                // action goes ahead.
                return dlg.IsPrimaryEnabled;
            };

            // Cancelling the dialog ends the flow with nothing written.
            if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;
            // Re-evaluated after closing, still without an approver, to learn whether a PIN is
            // needed.
            var final = PosPaymentAdjust.Evaluate(Facts(), Input(null));
            ReceiptApproval? stepUp = null;
            var summary = $"#{receipt.Number.ToString(CultureInfo.InvariantCulture)} · {t.MethodLabel(from)} → {t.MethodLabel(to)} · {Ux.Price(Input(null).Amount, money)}";
            if (final.NeedsPin)
            {
                // The approval request is labelled with the title and a receipt, method and amount
                // summary; a declined or cancelled request returns null.
                stepUp = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(
                    ApprovalKind.PaymentAdjust, $"{t.Title}: {summary}"));
                if (stepUp is null) { return; }
                // The verdict is recomputed with the approver's subject so the final result
                // reflects the step-up.
                final = PosPaymentAdjust.Evaluate(Facts(), Input(new AdjustApprover(stepUp.BySub, true)));
            }
            if (!final.Ok) { Session.ShowFlash(t.RefusalText(final.Refusal) ?? t.RefusalFeatureOff); return; }
            AdjustPair? pair = null;
            // One id ties the fiscal pair, the attempt and any debt together.
            var opId = Guid.NewGuid().ToString();
            if (final.FiscalMode == "correctionPair")
            {
                if (details is null) { Session.ShowFlash(t.RuEmpty); return; }
                // The "before" tenders are the original tenders with earlier adjustments applied,
                // so a repeated adjust starts from the current split.
                var tendersBefore = PosPaymentAdjust.TendersAfter(order.Tenders, order.Adjustments);
                pair = PosPaymentAdjustFiscal.BuildPair(opId, details, tendersBefore, final.TendersAfter, order.PaidDate,
                    AdjustServiceLineName(), probe?.SubjectSign ?? false);
                if (!pair.Ok)
                {
                    // Pair failures map to three texts: "empty", "method" and any other code,
                    // which is shown as a mismatch.
                    Session.ShowFlash(pair.Failure switch
                    {
                        "empty" => t.RuEmpty,
                        "method" => t.RuMethod,
                        _ => t.RuMismatch,
                    });
                    return;
                }
            }
            var attempt = new PaymentAdjustAttempt(opId, orderId, final, reasonText.Text,
                order.ShiftOpen ? "original" : "current", from == "card" && to == "cash" && marked, pair);
            PaymentAdjustDebt? debt = null;
            // A debt is written only for a fiscal pair, and it is saved before running so a later
            // failure can be resumed through PaymentAdjustDebtsHere and ResumePaymentAdjust.
            if (pair is not null)
            {
                debt = new PaymentAdjustDebt
                {
                    OpId = opId, LocationId = loc.Id, OrderId = orderId,
                    ReceiptId = receipt.Id, ReceiptNumber = receipt.Number, OrderNumber = receipt.OrderNumber,
                    CreatedAt = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                    Verdict = final, Reason = attempt.Reason, CountIn = attempt.CountIn,
                    TerminalVoided = attempt.TerminalVoided, Pair = pair, Approval = stepUp,
                };
                // If the debt cannot be saved, the adjust stops with the disk error and nothing is
                // run.
                if (!Ctl.SavePaymentAdjustDebt(debt))
                {
                    Session.ShowFlash(PosPaymentAdjustTexts.Fill(t.RuFailed, "error", "disk"));
                    return;
                }
            }
            // The debt is null for non-fiscal adjusts.
            await RunPaymentAdjustAsync(loc.Id, receipt.Id, receipt.OrderNumber, attempt, stepUp, debt);
        }

        // Name of the backcash service line (controller-owned text).
        private string AdjustServiceLineName() => Ctl.Texts.FiscalServiceLine;

        // The refusal, human — mapped from the stable codes. An unreachable device is never presented
        // as a confirmed closed shift.
        private UIElement AdjustRefusalBanner(string? code, PosPaymentAdjustSettings s, AdjustKktProbe? probe)
        {
            var t = AdjustTexts;
            // Two codes are rewritten using the probe so device state is not misreported; every
            // other code uses its refusal text with the "days" placeholder filled from the window
            // setting.
            var label = code switch
            {
                "adjust.kkt_shift_closed" when probe is { Reachable: false } => t.RuUnreachable,
                "adjust.no_correction" when probe is not null && probe.Note == "ffd_unknown" => t.RuFfdUnknown,
                _ => PosPaymentAdjustTexts.Fill(t.RefusalText(code) ?? t.RefusalFeatureOff, "days", s.WindowDays.ToString(CultureInfo.InvariantCulture)),
            };
            return Ux.Banner(label, BannerTone.Error, Ux.Id("pos-payment-adjust-refusal"));
        }

        // --- PC commands ------------------------------------------------------------------------------

        private PosPcCommandTexts Pc => PosPcCommandTexts.ForLocale(Session.Locale);

        /// <summary>
        /// Facts, labels and the run action are given; no hint delegate is supplied.
        /// </summary>
        private PosCommandHandler PcCommands() => new(PcFacts, PcLabel, PcRun, null);

        /// <summary>
        /// The order type is locked when the UI says so or when there is no next type; the drawer
        /// counts as ready with a bridge terminal or while online.
        /// </summary>
        private PosCommandContext PcFacts(PosCommandContext c) =>
            c.With("pc.dishCard", true)
                .With("pc.itemInfoArmed", _itemInfoArmed)
                .With("pc.orderType", O.OrderType)
                .With("pc.pickup", _ui.OrderType == "pickup")
                .With("pc.orderTypeLocked", _ui.OrderTypeLocked || PosPcCommands.DineInNext(_ui.OrderType) == null)
                .With("pc.drawerReady", Session.Bridge.Terminal is not null || Session.Network.IsOnline());

        /// <summary>
        /// The dine-in/to-go label names the type the command would switch to; unknown ids get no
        /// label.
        /// </summary>
        private string? PcLabel(string id) => id switch
        {
            "corporateTender" => "🏢 " + PosAppStrings.StoredValueCorpPayMethod,
            "itemInfo" => "ⓘ " + Pc.ItemInfo,
            "dineInToGo" => PosPcCommands.DineInNext(_ui.OrderType) == "dine-in" ? "🍽 " + Pc.DineIn : "🚶 " + Pc.ToGo,
            "cashDrawerOpen" => "🗄 " + Pc.DrawerOpen,
            "priceCheck" => "🔎 " + Pc.PriceCheck,
            "designMode" => "✏\uFE0F " + PosAppStrings.DesignModeEntryTitle,
            "lockScreen" => "🔐 " + Pc.Lock,
            _ => null,
        };

        private bool PcRun(string id)
        {
            // Each known id returns true even when it only starts async work; unknown ids return
            // false.
            switch (id)
            {
                case "corporateTender":
                    PayWith("corporate");
                    return true;
                case "itemInfo":
                    // Toggles the armed flag and re-renders so the pick banner appears or
                    // disappears.
                    _itemInfoArmed = !_itemInfoArmed;
                    CloseTicketSheet();
                    QueueRender();
                    return true;
                case "dineInToGo":
                    // The order type changes only when a next type exists; the command still
                    // reports handled.
                    if (PosPcCommands.DineInNext(_ui.OrderType) is { } next) { Ctl.SetOrderType(next); }
                    return true;
                case "cashDrawerOpen":
                    CloseTicketSheet();
                    // The drawer flow runs in the background with its own dialog.
                    _ = OpenDrawerAsync();
                    return true;
                case "priceCheck":
                    CloseTicketSheet();
                    _ = OpenPriceCheckAsync();
                    return true;
                case "designMode":
                    OpenDesignerCommand();
                    return true;
                case "lockScreen":
                    CloseTicketSheet();
                    // Locks the operator session with a null argument.
                    _shell.Models.Operator.Lock(null);
                    return true;
                default:
                    return false;
            }
        }

        // An armed item-info command turns the next menu tap into opening the dish card.
        private bool ConsumeItemInfoTap(CdnMenuItem item)
        {
            // When not armed it returns false with no side effects.
            if (!_itemInfoArmed) return false;
            // Disarmed before opening, so exactly one tap is redirected.
            _itemInfoArmed = false;
            QueueRender();
            OpenDishCard(item);
            return true;
        }

        private UIElement? ItemInfoBanner()
        {
            // The banner is shown only while item-info is armed.
            if (!_itemInfoArmed) return null;
            var hint = Toned(Ux.Text("ⓘ " + Pc.ItemInfoPickHint, "Garvora.Text.Body", null, true, true), "Pos.InfoText");
            hint.VerticalAlignment = VerticalAlignment.Center;
            var cancel = Ux.Button(Pc.ItemInfoCancel, Ux.Id("pos-item-info-pick-cancel"), () =>
            {
                // Cancelling disarms without opening anything and re-renders to remove the banner.
                _itemInfoArmed = false;
                QueueRender();
            }, ButtonKind.Normal, true);
            var box = new Border { Child = Ux.Split(hint, cancel), Margin = new Thickness(4) };
            // The style is a resource reference, so it follows resource changes.
            box.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Info");
            return Ux.Group("pos-item-info-pick", box, Pc.ItemInfoPickHint);
        }

        // Opening the drawer without a sale asks for a reason; "other" needs a comment.
        private async Task OpenDrawerAsync()
        {
            // Uses the same fallback as AdjustLocation: the workspace location, else the
            // session's.
            var loc = _ui.Location?.Id ?? Session.CurrentLocation?.Id;
            if (loc is null) return;
            var t = Pc;
            var reasons = new (string Key, string Label)[]
            {
                ("change", t.ReasonChange), ("cashCheck", t.ReasonCashCheck), ("mistake", t.ReasonMistake), ("other", t.ReasonOther),
            };
            // "change" is preselected, so confirming straight away needs no comment.
            var picked = "change";
            var comment = Ux.Input(Ux.Id("pos-drawer-comment"), t.DrawerComment, "", false, false, 200);
            // Hidden until a confirm with "other" and an empty comment.
            var error = Toned(Ux.Caption(t.DrawerCommentRequired), "Pos.DangerText");
            error.Visibility = Visibility.Collapsed;
            ContentControl chips = new() { IsTabStop = false, Focusable = false };
            // Each pick re-renders the chips so the chosen reason is drawn as Primary.
            void RenderChips() => chips.Content = Ux.Split(reasons.Select(r => (UIElement)Ux.Button(r.Label,
                Ux.Id("pos-drawer-reason-" + r.Key), () => { picked = r.Key; RenderChips(); },
                r.Key == picked ? ButtonKind.Primary : ButtonKind.Normal, true)).ToArray());
            RenderChips();
            var hint = Ux.Caption(t.DrawerHint);
            hint.TextWrapping = TextWrapping.Wrap;
            // The body is built once and reused, so the chosen reason and comment carry over when
            // the dialog is shown again.
            var body = Ux.Column(8, hint, Ux.Section(t.DrawerReason), chips, comment, error);
            // Cancel leaves without opening the drawer; a confirm that is still invalid shows the
            // error and reopens the same dialog.
            while (true)
            {
                if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
                {
                    Title = t.DrawerTitle, Content = body, PrimaryText = t.DrawerConfirm, SecondaryText = t.Cancel,
                    PrimaryTestId = Ux.Id("pos-drawer-confirm"), SecondaryTestId = Ux.Id("pos-drawer-cancel"),
                }.TestId("pos-drawer-dialog")))
                {
                    return;
                }
                if (picked != "other" || comment.Text.Trim().Length > 0) break;
                error.Visibility = Visibility.Visible;
            }
            // The reason key, its label and the comment form the journal detail.
            var detail = PosPcCommands.DrawerDetail(picked, reasons.First(r => r.Key == picked).Label, comment.Text);
            var kick = await Session.Bridge.OpenDrawerAsync(loc, Session.Life);
            var journal = PosPcCommands.DrawerJournalDetail(kick, detail);
            // A risk entry with amount 0 is recorded only when a journal detail is produced for
            // the kick result.
            if (journal is not null) { Ctl.RecordRisk("drawer_no_sale", loc, 0d, journal); }
            // A null result and a missing bridge share the need-bridge message; any other
            // non-opened result reports failure.
            Session.ShowFlash(kick switch
            {
                PosPcCommands.DrawerKick.Opened => t.DrawerOpened,
                null or PosPcCommands.DrawerKick.NoBridge => t.NeedBridge,
                _ => t.DrawerFailed,
            });
        }
}
