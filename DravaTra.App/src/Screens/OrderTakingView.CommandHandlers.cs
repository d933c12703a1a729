/*
 * Builds and runs the order-taking screen's command rail: tile labels, hints and automation tags,
 * split choice tiles for the quantity multiplier and sticky variant, and the action behind each
 * command code. Labels and actions resolve in the same order: a fixed switch of built-in codes,
 * then template commands, then the ordered handler list, where the first handler to answer wins.
 * RunCommand first asks PosBillAutoSave whether the bill must be saved, using a context that
 * CommandContext builds and folds through every handler. The file also holds the dialog flows
 * several codes open: the new-order discard prompt, a data refresh guarded by a flag, the
 * repeat-round confirm, and the guest bill, whose pay action runs only after its dialog closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Taking;
using Garvora.UI.Controls;
using DravaTra.Design.Texts;
using DravaTra.App.Session;
using Garvora.Sync;
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;
using Garvora.Device.Security;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using Garvora.Scan;
using Garvora.UI;

namespace DravaTra.App.Screens;

    public sealed partial class OrderTakingView : UserControl
    {
        /// <summary>The <c>qtyMultiplier</c> / <c>stickyVariant</c> option tile as a <c>split</c>
        /// choice: the tile <b>is</b> its display (the armed state), each preset a pick, Other
        /// last. <c>null</c> for every other option and for any other choice style.</summary>
        private UIElement PresetChoice(DravaTra.Catalog.PosCommandState c)
        {
            // Only these two command ids get a split tile, and only while the command is enabled;
            // any other id, or a disabled command, yields null.
            if (c.Id is not ("qtyMultiplier" or "stickyVariant") || !c.Enabled) return null;
            var view = ChoiceViewOf(_ui, c.Id, null, "row", null);
            // Any choice style other than split also yields null, so the same command can still
            // render some other way.
            if (view.Style != "split") return null;
            var t = ChoiceTexts;
            var host = ChoiceHost;
            // CommandTestId kebab-cases the id, so "qtyMultiplier" becomes
            // "pos-cmd-qty-multiplier" before Ux.Id wraps it.
            var tid = CommandTestId(c.Id);
            // The tail is the prefix shared by this tile's pick ids and is passed to the face
            // alongside the command's test id.
            var tail = c.Id == "qtyMultiplier" ? "pos-qty-multiplier" : "pos-sticky-variant";
            // The local Face closes over tid and tail, so both branches build their face with the
            // same tags and differ only in display, armed state and items.
            PosChoiceSplit Face(string display, bool armed, List<PosChoiceItem> items) =>
                new PosChoiceSplit(display, armed, items, tid, tail);
            UIElement split;
            if (c.Id == "qtyMultiplier")
            {
                // A non-null Pending means a multiplier is armed and waiting for the next line.
                var armed = _qtyArm.Pending;
                // Display priority runs armed label, then the host's last value (QtyLast 3 shows
                // "✖ ×3"), then the plain quantity label.
                var display = armed is not null
                    ? QtyMultiplierLabel()
                    : host.QtyLast is { } lastQty
                        ? "✖ ×" + lastQty.ToString(CultureInfo.InvariantCulture)
                        : "✖ " + SaleTexts.Qty;
                var items = new List<PosChoiceItem>();
                // One pick per preset, tagged by its number (preset 5 gives
                // "pos-qty-multiplier-pick-5"); a preset is marked selected only when it equals
                // the armed value, and none is marked while nothing is armed.
                foreach (var n in PosQtyMultiplier.Presets)
                {
                    var ns = n.ToString(CultureInfo.InvariantCulture);
                    items.Add(new PosChoiceItem(ns, "×" + ns,
                        Ux.Id("pos-qty-multiplier-pick-" + ns), armed == n, true));
                }
                // Other is added after the presets, so it is always the last pick, and it is never
                // marked selected.
                items.Add(new PosChoiceItem("other", t.Other,
                    Ux.Id("pos-qty-multiplier-pick-other"), false, true));
                // The parameterless callback opens the Other prompt and reports true. Picks send
                // "other" to the same prompt and numeric values to the preset path. A value that
                // does not parse as an int is ignored. Both async flows are discarded with `_ =`,
                // so they are not awaited here.
                split = PosChoiceButtons.Split(Face(display, armed is not null, items), t,
                    () => { _ = QtyOtherAsync(host); return true; },
                    pick =>
                    {
                        if (pick.Value == "other") _ = QtyOtherAsync(host);
                        else if (int.TryParse(pick.Value, out var q)) QtyMultiplierTakePreset(q, host);
                    });
            }
            else
            {
                // The sticky branch reads three controller values: the choices on offer, the
                // currently armed set and the last-used set.
                var choices = Ctl.StickyChoices();
                var armedChoices = Ctl.Sticky.Value;
                var last = Ctl.StickyLast.Value;
                // Display priority mirrors the multiplier: the armed set is filled into the armed
                // template under the "v" placeholder, then the last-used set, then the bare
                // command text.
                var display = armedChoices.Count > 0
                    ? "📏 " + PosStickyVariantTexts.Fill(StickyTexts.CmdArmed, "v",
                        PosStickyVariant.Label(armedChoices))
                    : last.Count > 0
                        ? "📏 " + PosStickyVariant.Label(last)
                        : "📏 " + StickyTexts.Cmd;
                var items = new List<PosChoiceItem>();
                foreach (var ch in choices)
                {
                    // Each character that is not a letter or digit becomes '-' for the test id
                    // only, so a key like "1/2 L" tags as "pos-sticky-variant-pick-1-2-L" while
                    // the pick keeps the raw key as its value.
                    var key = string.Concat(ch.Key.Select(x => char.IsLetterOrDigit(x) ? x : '-'));
                    // A pick is shown selected only when exactly one choice is armed and it is
                    // this one; with several choices armed, no pick is highlighted.
                    items.Add(new PosChoiceItem(ch.Key, ch.Label,
                        Ux.Id("pos-sticky-variant-pick-" + key),
                        armedChoices.Count == 1 && armedChoices[0].Key == ch.Key, true));
                }
                // Other uses OtherKey as its value, and the pick handler below tests against the
                // same constant.
                items.Add(new PosChoiceItem(OtherKey, t.Other,
                    Ux.Id("pos-sticky-variant-pick-other"), false, true));
                split = PosChoiceButtons.Split(Face(display, armedChoices.Count > 0, items), t,
                    () => { _ = TakeStickyCustomAsync(host); return true; },
                    pick =>
                    {
                        // Any pick other than Other arms a single sticky choice built from the
                        // pick's value and label, replacing whatever set was armed.
                        if (pick.Value == OtherKey) _ = TakeStickyCustomAsync(host);
                        else TakeSticky(new[] { new PosStickyChoice(pick.Value, pick.Label) }, host);
                    });
            }
            // The spacing margin applies only when the built tile is a FrameworkElement; otherwise
            // it is returned unchanged.
            if (split is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 6, 6);
            return split;
        }

        /// <summary>The multiplier's Other: disarms, asks for a quantity, remembers what got
        /// armed as the host's last value, then repaints.</summary>
        private async Task QtyOtherAsync(PosChoiceHost host)
        {
            // Disarming first means that, after the prompt, Pending holds only what the prompt
            // itself armed. If the prompt arms nothing, QtyLast keeps its previous value.
            _qtyArm.Disarm();
            await OpenQtyMultiplierAsync();
            if (_qtyArm.Pending is { } n) host.QtyLast = n;
            // The repaint picks up the new armed state and last value for the tile's display.
            QueueRender();
        }

        /// <summary>The table picker shows as a button: <c>sheet</c> yes, <c>segments</c> no,
        /// otherwise the view's own setting.</summary>
        private bool TableAsButton
        {
            get
            {
                // The table's choice view is recorded on PosChoiceHost before its style decides.
                // Any style other than sheet or segments defers to the view's TablePickerButton
                // setting.
                var view = ChoiceViewOf(_ui, "table", null, "row", null);
                PosChoiceHost.Record("table", view);
                return view.Style switch
                {
                    "sheet" => true,
                    "segments" => false,
                    _ => _ui.View.TablePickerButton,
                };
            }
        }

        /// <summary>The context the palette speaks in — what's on the ticket now and the installer's
        /// gates.</summary>
        private PosCommandContext CommandContext()
        {
            // The context combines shell state (checkout, shift), session gates and network status
            // with the screen's options; Taking is always true on this screen.
            var models = _shell.Models;
            var shift = models.Shift.State.Value;
            var ctx = new PosCommandContext
            {
                Taking = true,
                Checkout = _shell.Checkout is not null,
                ShiftOpen = shift.HasOpenShift,
                ShiftBusy = shift.Busy,
                CanHallAdmin = Session.CanHallAdmin,
                Online = Session.Network.IsOnline(),
                CanSubmit = CanSubmitNow,
                MoveLinesOption = O.MoveLines,
                DiscardOption = O.DiscardTicket,
                // The hand-off queue size that gates the "next order handed off" shortcut.
                HandoffCount = OmniOrders
                    .HandoffQueue(Session.Monitor.Orders.Orders, Session.CurrentLocation?.Id).Count,
            };
            // Ticket facts are added first, then template facts, then each handler's Facts in list
            // order. Each handler receives the previous result, so a later handler sees facts
            // added by an earlier one.
            return CommandHandlers.Aggregate(WithTemplateFacts(PosScreenCommands.WithTicket(ctx, _ui, ServiceMode)),
                (ctx, h) => h.Facts(ctx));
        }

        /// <summary>The screen's inline command handlers — one ordered list, so
        /// <see cref="CommandLabel"/> and <see cref="RunCommand"/> fall through the same handlers
        /// and can never disagree.</summary>
        private IReadOnlyList<PosCommandHandler> CommandHandlers => _commandHandlers ??= new[]
        {
            PcCommands(),
            KeypadCommands(),
            ArrangeCommands(),
            ServiceCommands(),
            KitchenPauseCommands(),
            LastCallerCommands(),
            DaySummaryCommandsHandler(),
            ManagerAssistCommandsHandler(),
            EqualSplitCommands(),
            QrPayCommands(),
            BnplCommands(),
            ParcelCommands(),
            StockReserveCommands(),
            VisitCommands(),
            NetworkReturnCommands(),
            SkuCommands(),
            SerialCommands(),
            SchoolCommands(),
            TaxFreeCommands(),
            HotelCommands(),
            WaitlistHandler(),
            ShiftCommands(),
            LifecycleCommands(),
            KitchenCommands(),
            AdvanceCommands(),
            MembershipCommands(),
            LayawayCommands(),
            HallCommands(),
            CompCommands(),
            NumpadCommands(),
            OrderReadyCommands(),
            StockToolsCommands(),
            GiftReceiptCommands(),
            LineStaffCommands(),
            QuickMenuCommands(),
            LabelPrintCommands(),
            TrainingCommands(),
            GiftCardLoadCommands(),
            ReturnCreditCommands(),
            FreePriceCommands(),
            PaymentAdjustCommands(),
            PayLinkCommands(),
            FiscalFirstCommands(),
            FeatureCommands(),
            DockCommands(),
            CustomButtonCommands(),
        };

        /// <summary>
        /// Handlers are asked in list order and the first non-null label wins, so an earlier
        /// handler shadows a later one for the same id. The result is null when no handler claims
        /// the id.
        /// </summary>
        private string HandlerLabel(string id) =>
            CommandHandlers.Select(h => h.Label(id)).FirstOrDefault(l => l != null);

        /// <summary>A handled tile's secondary hint: the first answer over the folded handlers,
        /// like <see cref="HandlerLabel"/>.</summary>
        private string HandlerHint(string id) =>
            CommandHandlers.Select(h => h.Hint?.Invoke(id)).FirstOrDefault(l => l != null);

        /// <summary>
        /// The loop stops at the first handler whose Run returns true; if none claims the id,
        /// nothing happens and nothing is reported.
        /// </summary>
        private void RunHandler(string id)
        {
            foreach (var h in CommandHandlers)
                if (h.Run(id)) return;
        }

        /// <summary>
        /// Built-in codes get a fixed icon and text. Any other id tries the template label, then
        /// the handlers, then falls back to the id itself, so an unclaimed code "foo" shows as
        /// "foo".
        /// </summary>
        private string CommandLabel(string id) => id switch
        {
            "onlineOrdersOpen" => "🛍 " + PosAppStrings.PosOnlineOrders,
            "readyQueue" => "🛎 " + PosAppStrings.PosOnlineFilterHandoff,
            "reservationsOpen" => "📅 " + PosAppStrings.PosHallTabReservations,
            "xReport" => "📊 " + PosAppStrings.PosXReport,
            "cashIn" => "📥 " + PosAppStrings.PosMovementPayIn,
            "cashOut" => "📤 " + PosAppStrings.PosMovementPayOut,
            "cashDrop" => "🏦 " + PosAppStrings.PosMovementDrop,
            "closeCashShift" => "🔴 " + PosAppStrings.PosCloseShift,
            "switchCashier" => "🪪 " + PosAppStrings.PosPinSwitchTitle,
            "hardware" => "🔌 " + PosAppStrings.AppBridgeSection,
            "offlineQueueStatus" => "📶 " + PosAppStrings.WinCmdStatus,
            "refreshPosData" => "🔄 " + PosAppStrings.ServiceRefreshData,
            "code" => "🔢 " + PosAppStrings.ServiceCodeEntryTitle,
            "newOrder" => "＋ " + PosAppStrings.PosNewOrder,
            "parkTicket" => "🅿️ " + PosAppStrings.WinCmdPark,
            "receiptsHistory" => "🧾 " + PosAppStrings.PosReceiptsHistory,
            "lastReceipt" => "🧾 " + PosAppStrings.ServiceLastReceipt,
            "receiptSend" => "✉️ " + ReceiptSendTexts.ForLocale(Session.Locale).Command,
            "refundQuick" => "💸 " + PosAppStrings.PosRefund,
            "giftCardSale" => "🎁 " + PosAppStrings.StoredValueGcSellAction,
            "debtRepay" => "📒 " + PosAppStrings.StoredValueDebtRepayAction,
            "giftCardRedeem" => "🎁 " + PosAppStrings.StoredValueGcPayMethod,
            "debtTender" => "📒 " + PosAppStrings.StoredValueDebtPayMethod,
            "moveLines" => "↔ " + PosAppStrings.MoveLinesOpen,
            "repeatRound" => "🔂 " + PosAppStrings.ServiceRepeatRound,
            "clearTicket" => "🗑 " + PosAppStrings.PosTakingDraftDeleteAction,
            "posWriteoff" => "🗑 " + PosAppStrings.WriteoffCommand,
            "discount" => "% " + SaleTexts.Discount,
            "qtyMultiplier" => QtyMultiplierLabel(),
            "precheck" => "🧾 " + Tw.Precheck,
            "reseat" => "🪑 " + PosAppStrings.BillTransferAction,
            "customerLookup" => CustomerCommandLabel(),
            "customerLast" => CustomerLastLabel(),
            "mixedTender" => "🧮 " + PosMixedTexts.ForLocale(Session.Locale).SplitPayment,
            _ => TemplateCommandLabel(id) ?? HandlerLabel(id) ?? id,
        };

        /// <summary>The stable automation tag of a command-rail tile — the code kebab-cased.</summary>
        internal static string CommandTestId(string id) =>
            Ux.Id("pos-cmd-" + string.Concat(id.Select((ch, i) =>
                char.IsUpper(ch) ? (i > 0 ? "-" : "") + char.ToLowerInvariant(ch) : ch.ToString())));

        // ── run a command ───────────────────────────────────────────────────

        /// <summary>The command decision point: a command that needs the bill saved first waits
        /// for the save, then runs.</summary>
        private void RunCommand(string id)
        {
            // Needs judges the id against a freshly built context. When a save is required, the
            // command runs only from the save's continuation and this call returns at once.
            if (PosBillAutoSave.Needs(id, CommandContext()))
            {
                SaveBillThenAsync(() => RunCommandNow(id));
                return;
            }
            RunCommandNow(id);
        }

        /// <summary>Runs a command's action directly.</summary>
        private void RunCommandNow(string id)
        {
            var models = _shell.Models;
            // The cases here must stay in step with CommandLabel's codes; anything not listed
            // reaches the template and handler fallback in the default branch.
            switch (id)
            {
                case "onlineOrdersOpen":
                    _shell.OpenOnlineOrders(); break;
                case "readyQueue":
                    _shell.OpenOnlineOrders(handoffOnly: true); break;
                case "reservationsOpen":
                    _shell.OpenReservations(); break;
                case "xReport":
                    _shell.OpenXReport(); break;
                case "cashIn":
                    _shell.OpenCashShift(CashShiftEntry.PayIn); break;
                case "cashOut":
                    _shell.OpenCashShift(CashShiftEntry.PayOut); break;
                case "cashDrop":
                    _shell.OpenCashShift(CashShiftEntry.Drop); break;
                case "closeCashShift":
                    _shell.OpenCashShift(CashShiftEntry.Close); break;
                case "switchCashier":
                    models.Operator.OpenSwitch(); break;
                case "hardware":
                    _shell.OpenBridge(); break;
                case "offlineQueueStatus":
                    _shell.OpenSyncStatus(); break;
                case "refreshPosData":
                    // Async commands are started and discarded with `_ =`, so the rail does not
                    // wait for them.
                    _ = RefreshDataAsync();
                    break;
                case "code":
                    OpenCodeEntry();
                    break;
                case "newOrder":
                    _ = NewOrderAskAsync();
                    break;
                case "parkTicket":
                    Park();
                    break;
                case "receiptsHistory":
                // Quick refund has no flow of its own and opens the same receipts screen as
                // history.
                case "refundQuick":
                    _shell.OpenReceipts(); break;
                case "lastReceipt":
                    _ = models.Receipts.PrintLastAsync(); break;
                case "receiptSend":
                    _ = SendLastReceiptAsync(); break;
                case "giftCardSale":
                    _ = _shell.Models.Standalone.OpenGiftCardSaleAsync(); break;
                case "debtRepay":
                    _ = _shell.Models.Standalone.OpenDebtRepayAsync(); break;
                case "giftCardRedeem":
                    PayWith("giftcard"); break;
                case "debtTender":
                    PayWith("debt"); break;
                case "moveLines":
                    _ = _taking.MoveLines.OpenAsync(); break;
                case "repeatRound":
                    _ = RepeatRoundAsync(); break;
                case "clearTicket":
                    _ = DiscardAsync(); break;
                case "posWriteoff":
                    OpenWriteoff(); break;
                case "discount":
                    // Commands that open their own sheet or dialog (discount, precheck, reseat,
                    // last customer, write-off, new order) release the open ticket sheet first.
                    CloseTicketSheet();
                    _ = OpenDiscountAsync(); break;
                case "qtyMultiplier":
                    _ = OpenQtyMultiplierAsync(); break;
                case "precheck":
                    CloseTicketSheet();
                    // Unlike the discarded tasks, the precheck print goes to Observe with a
                    // "precheck" tag.
                    Observe(PrintTableBillAsync(false), "precheck"); break;
                case "reseat":
                    CloseTicketSheet();
                    _ = OpenReseatAsync(); break;
                case "customerLookup":
                    _ = OpenCustomerAsync(); break;
                case "customerLast":
                    CloseTicketSheet();
                    _ = AttachLastCustomerAsync(); break;
                case "mixedTender":
                    PayWith("mixed"); break;
                default:
                    // Template rails own their codes first; a template miss falls through to the handlers.
                    if (!RunTemplateCommand(id)) RunHandler(id);
                    break;
            }
        }

        /// <summary>Fresh ticket with a discard-ask while the current one carries content (the
        /// command mirror of the poster's New control — <see cref="PosDiscardAsk.NewOrderAsks"/>).</summary>
        internal static async System.Threading.Tasks.Task<bool> ConfirmNewOrderAsync(
            DependencyObject anchor, PosSession session)
        {
            // When the current ticket needs no discard prompt, this returns true at once.
            // Otherwise the result is true only when the dialog returns exactly true, so a cancel
            // or dismiss counts as false.
            if (!PosDiscardAsk.NewOrderAsks(session.Controller.Taking.Value)) return true;
            var texts = PosDiscardAskTexts.For(session.Locale);
            return await GarvoraDialogs.ShowAsync(anchor,
                new GarvoraDialog
                {
                    Title = texts.NewOrderTitle,
                    Content = GarvoraDialogs.Message(PosAppStrings.PosTakingDraftDeleteConfirmText),
                    PrimaryText = PosAppStrings.PosNewOrder,
                    SecondaryText = texts.Stay,
                    IsDestructive = true,
                    PrimaryTestId = Ux.Id("pos-menu-discard-confirm"),
                    SecondaryTestId = Ux.Id("pos-menu-discard-cancel"),
                }.TestId(Ux.Id("pos-menu-discard-ask"))) == true;
        }

        private async System.Threading.Tasks.Task NewOrderAskAsync()
        {
            // On cancel the current ticket is left as it is; on confirm the sheet closes before
            // the fresh ticket starts.
            if (!await ConfirmNewOrderAsync(this, Session)) return;
            CloseTicketSheet();
            _taking.NewTicket();
        }

        /// <summary>Releases the open ticket sheet before a rail command continues.</summary>
        private void CloseTicketSheet()
        {
            // Closing applies only when a ticket sheet is open; otherwise nothing happens.
            if (_ticketSheet is { } open) _shell.Close(open);
        }

        /// <summary>Opens the write-off screen, handing it the new-ticket continuation.</summary>
        private void OpenWriteoff()
        {
            CloseTicketSheet();
            // NewTicket is handed over as a method group, so the write-off model decides whether
            // and when a fresh ticket starts.
            _shell.Models.Writeoff.Open(_taking.NewTicket);
        }

        /// <summary>Opens the shared <see cref="ReceiptSendDialog"/> for the shift's last
        /// receipt; nothing happens when there is none.</summary>
        private async System.Threading.Tasks.Task SendLastReceiptAsync()
        {
            // When the shift has no last receipt, this returns without opening a dialog or
            // flashing a message.
            var last = await _shell.Models.Receipts.LastOfShiftAsync();
            if (last is null) return;
            // The loader ignores its argument and returns the receipt already fetched, so the
            // dialog makes no second lookup.
            await ReceiptSendDialog.ShowAsync(this, Session, last.LocationId, _ => Task.FromResult(last),
                false);
        }

        /// <summary>Pulls fresh data while online, one pull at a time, and flashes the outcome
        /// (with the count of queued operations still waiting).</summary>
        private async Task RefreshDataAsync()
        {
            // Offline, only the offline message is flashed; the flag is not touched and no pull
            // starts.
            if (!Session.Network.IsOnline())
            {
                Session.Flash.Value = PosAppStrings.ServiceRefreshOffline;
                return;
            }
            // The flag is set before the first await, so a second tap during a pull returns at
            // once.
            if (_refreshing) return;
            _refreshing = true;
            // Any failure other than cancellation flashes the failed message; cancellation
            // propagates. In every case the finally block clears the flag so a later refresh can
            // run.
            try
            {
                var kept = await Ctl.RefreshDataAsync(Session.Life);
                var pending = Session.SyncStatus.Value.Waiting;
                // A false result flashes failure. Success with 2 operations still queued flashes
                // the pending message with "2"; with none it flashes plain success.
                Session.Flash.Value = !kept ? PosAppStrings.ServiceRefreshFailed
                    : pending > 0 ? PosAppStrings.ServiceRefreshDonePending(pending.ToString(CultureInfo.CurrentCulture))
                    : PosAppStrings.ServiceRefreshDone;
            }
            catch (Exception e) when (e is not OperationCanceledException) { Session.Flash.Value = PosAppStrings.ServiceRefreshFailed; }
            finally { _refreshing = false; }
        }

        // ── repeat round ──

        /// <summary>Re-orders this table's last sent round after a confirm listing the copied
        /// lines and the skipped ones with their reasons.</summary>
        private async Task RepeatRoundAsync()
        {
            // NothingSent gets its own message. Any other non-ready kind, or Ready without a plan,
            // flashes "nothing to copy".
            var state = await Ctl.RepeatRoundStateAsync(Session.Life);
            if (state.Kind != PosRepeatRound.StateKind.Ready || state.Plan is not { } p)
            {
                Session.Flash.Value = state.Kind == PosRepeatRound.StateKind.NothingSent
                    ? PosAppStrings.ServiceRepeatNothingSent : PosAppStrings.ServiceRepeatNothingToCopy;
                return;
            }

            // The confirm body lists the copied lines first, then the skipped heading and lines
            // only when some were skipped, then the hint.
            var body = new StackPanel();
            foreach (var l in p.Copy)
                body.Children.Add(Ux.Group("pos-repeat-round-line", Ux.Text(RepeatLineText(l), "Pos.Text.Body", null, false, true)));
            if (p.Skipped.Count > 0)
            {
                var head = Ux.Text(PosAppStrings.ServiceRepeatSkippedHead, "Pos.Text.Label", null, true, true);
                head.Margin = new Thickness(0, 8, 0, 0);
                body.Children.Add(head);
                foreach (var s in p.Skipped)
                    body.Children.Add(Ux.Group("pos-repeat-round-skipped",
                        Ux.Caption($"{PosRepeatRound.Summary(s.Line)} — {RepeatReasonText(s.Reason)}")));
            }
            var hint = Ux.Caption(PosAppStrings.ServiceRepeatConfirmHint);
            hint.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(hint);

            var ok = await GarvoraDialogs.ShowAsync(this,
                new GarvoraDialog
                {
                    Title = PosAppStrings.ServiceRepeatConfirmTitle,
                    Content = body,
                    PrimaryText = PosAppStrings.ServiceRepeatConfirmOk,
                    SecondaryText = PosAppStrings.PosCancel,
                    PrimaryTestId = Ux.Id("pos-repeat-round-confirm"),
                });
            // Declining the confirm leaves the ticket unchanged.
            if (!ok) return;

            // ApplyRepeatRound reports how many lines it added, and the flash appears only for a
            // positive count, so zero stays silent.
            var added = Ctl.ApplyRepeatRound(p);
            if (added > 0)
                Session.Flash.Value = PosAppStrings.ServiceRepeatAdded(added.ToString(CultureInfo.CurrentCulture));
        }

        // ── guest bill ──

        /// <summary>The running bill of the active guest: one card per line with a
        /// <c>pos-guest-bill-line-{lineId}</c> test id, the guest's total and a hint; on a sent
        /// order it also offers the guest's precheck and payment.</summary>
        private async System.Threading.Tasks.Task ShowGuestBillAsync()
        {
            // A guest number of zero or less means there is no active guest, so no bill is shown.
            var view = GuestBill.Of(_ui.Lines, _ui.SentLines, _ui.ActiveGuestNo);
            if (view.GuestNo <= 0) return;
            var nStr = view.GuestNo.ToString(CultureInfo.CurrentCulture);
            var col = Ux.Column(4);
            // The empty placeholder appears only when the guest has no lines, and the total row
            // only when it has some.
            if (view.Lines.Count == 0)
                col.Children.Add(Ux.Group("pos-guest-bill-empty", Ux.Caption(PosAppStrings.ServiceGuestBillEmpty)));
            foreach (var l in view.Lines)
                col.Children.Add(Ux.Group("pos-guest-bill-line-" + l.LineId,
                    Ux.Split(
                        Ux.Text(PosRepeatRound.Summary(l), "Garvora.Text.Body", null, false, true),
                        Ux.Text(Ux.Price(l.LineTotal, _ui.Currency), "Garvora.Text.Body", null, false, true))));
            if (view.Lines.Count > 0)
                col.Children.Add(Ux.Group("pos-guest-bill-total",
                    Ux.Split(
                        Ux.Text(PosAppStrings.ServiceGuestBillBanner(nStr), "Garvora.Text.Body", null, true, true),
                        Ux.Text(Ux.Price(view.Total, _ui.Currency), "Garvora.Text.Body", null, true, true))));
            var hint = Ux.Caption(PosAppStrings.ServiceGuestBillHint);
            hint.Margin = new Thickness(0, 8, 0, 0);
            col.Children.Add(hint);
            // The dialog is built before the buttons so the pay click can close it from inside its
            // handler.
            var dlg = new GarvoraDialog
            {
                Title = PosAppStrings.ServiceGuestBillBanner(nStr),
                Content = col,
                PrimaryText = PosAppStrings.ServiceGuestBillAll,
                PrimaryTestId = Ux.Id("pos-guest-bill-all"),
            };
            // The pay click sets this action, and it runs only after ShowAsync returns, so
            // printing and payment happen once the dialog is gone.
            Func<Task> after = default;
            var order = _ui.TargetOrder;
            // Precheck and pay are offered only for an existing order outside draft mode.
            if (order is not null && !_ui.DraftMode)
            {
                // The guest number is copied into a local so the button closures keep it.
                var guestNo = view.GuestNo;
                // Lines not sent yet with positive quantity that belong to this guest, or to no guest
                // at all, count as unsent. When there are none, the guest's rounds print as already
                // applied.
                var unsent = _ui.Lines.Any(l => !l.KitchenLocked && l.Quantity > 0 && (l.GuestNo == guestNo || l.GuestNo == null));
                // The precheck button prints this guest's bill, passing whether unsent lines
                // exist, through a silent Observe.
                var paperRow = Ux.Row(
                    Ux.Button("🧾 " + PosAppStrings.ServiceGuestPrecheck,
                        testId: Ux.Id("pos-guest-precheck"),
                        onClick: () => Observe(PrintGuestBillAsync(guestNo, unsent),
                                               "guest.precheck", silent: true)),
                    Ux.Button("💳 " + PosAppStrings.ServiceGuestPay,
                        testId: Ux.Id("pos-guest-pay"),
                        onClick: () =>
                        {
                            // Rounds print as a precheck, pre-applied when no unsent lines exist.
                            // Guest pay then opens, and the tender is confirmed only if it opened
                            // for this same guest. Card is used when the location's profile
                            // enables card payment, otherwise cash.
                            after = async () =>
                            {
                                await PrintGuestRoundsAsync(order, order.QrCodeName ?? order.QrCode,
                                    order.OrderNumber, Session.CurrentLocation?.Id,
                                    serial: false, guestNos: new[] { guestNo },
                                    preApplied: !unsent, precheck: true);
                                var gp = _shell.Models.GuestPay;
                                await gp.OpenAsync(order, guestNo);
                                if (gp.State.Value?.GuestNo == guestNo)
                                    await gp.ConfirmAsync(PosTenantSettings.CardPaymentEnabled(Session.TakingSettings.ProfileOf(Session.CurrentLocation?.Id)) ? "card" : "cash");
                            };
                            // Closing with true ends the awaited ShowAsync, which lets the stored
                            // action run.
                            dlg.Close(true);
                        }));
                paperRow.Margin = new Thickness(0, 8, 0, 0);
                col.Children.Add(paperRow);
            }
            await GarvoraDialogs.ShowAsync(this, dlg);
            // The action stays null when the dialog closes any way other than the pay button, so
            // nothing further runs.
            if (after is not null) await after();
        }
    }
