/*
 * Nested helpers behind the order-taking screen: the payment-adjust card, the debt-saving send
 * helper, drawer-reason chips, a price lookup panel and the failed-print log. Each helper keeps
 * its selection in plain fields and rebuilds its WPF content from them; click handlers change a
 * field and then call the matching Refresh or Render method. PaymentAdjustSend passes its
 * locationId to the view's controller and fiscal ops, and stores each attempt on the debt record.
 * Work that touches the UI from progress callbacks or reloads is queued on the view's Dispatcher.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Money.PaymentAdjust;
using DravaTra.Service.PrintQueue;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private sealed partial class PaymentAdjustCard
    {
        /// <summary>
        /// Rebuilds the source, target and reason chip groups and the confirmation chip from the
        /// current from, to, code and marked values, then calls RefreshState. Every chip handler
        /// below calls back into this method, so the whole card is redrawn after each click.
        /// </summary>
        internal void RefreshCard()
        {
            var fromRow = new WrapPanel();
            foreach (var m in sources)
            {
                var chip = Ux.Chip(t.MethodLabel(m), m == from, Ux.Id("pos-payment-adjust-from-" + m), () =>
                {
                    from = m;
                    // XOR: only the SOURCE changes, target falls back to the next allowed one.
                    if (to == from || !PosPaymentAdjust.Targets(from, country).Contains(to))
                        to = PosPaymentAdjust.Targets(from, country).FirstOrDefault() ?? "";
                    // The confirmation belongs to the old method pair, so it is cleared. The
                    // amount is reset to SourceLeft() with at most two decimals in invariant
                    // culture: 12.5 shows as "12.5" and 12 shows as "12".
                    marked = false;
                    amount.Text = SourceLeft().ToString("0.##", CultureInfo.InvariantCulture);
                    RefreshCard();
                });
                chip.Margin = new Thickness(0, 0, 6, 6);
                fromRow.Children.Add(chip);
            }
            fromHolder.Content = Ux.Group("pos-payment-adjust-from", fromRow, t.From);

            var toRow = new WrapPanel();
            // Target chips come from Targets(from, country), so the list follows the currently
            // selected source.
            foreach (var m in PosPaymentAdjust.Targets(from, country))
            {
                var chip = Ux.Chip(t.MethodLabel(m), m == to, Ux.Id("pos-payment-adjust-to-" + m), () =>
                {
                    to = m;
                    // A new target also clears the physical confirmation, so a card→cash mark
                    // can't carry over to another pair.
                    marked = false;
                    RefreshCard();
                });
                chip.Margin = new Thickness(0, 0, 6, 6);
                toRow.Children.Add(chip);
            }
            toHolder.Content = Ux.Group("pos-payment-adjust-to", toRow, t.To);

            var reasonRow = new WrapPanel();
            foreach (var r in settings.Reasons)
            {
                var chip = Ux.Chip(t.ReasonLabel(r), code == r, Ux.Id("pos-payment-adjust-reason-" + r), () =>
                {
                    // Clicking the selected reason again sets code back to null. At most one
                    // reason is picked at a time.
                    code = code == r ? null : r;
                    RefreshCard();
                });
                chip.Margin = new Thickness(0, 0, 6, 6);
                reasonRow.Children.Add(chip);
            }
            reasonHolder.Content = Ux.Group("pos-payment-adjust-reason", reasonRow, t.Reason);

            // Physical cross-device confirmation (+24): the operator moved the real money — card-line
            // void/return or cash brought/taken. Unchecked for an ordinary XOR, so those skip it.
            string? mark = (from, to) switch
            {
                ("card", "cash") => t.TerminalVoided,
                ("cash", "card") => t.CardTaken,
                _ => null,
            };
            // Only the two pairs matched above get a chip; for any other pair Content is null and
            // the chip disappears. Here from == "card" holds only for card→cash, which picks the
            // terminal-voided id.
            markHolder.Content = mark == null
                ? null
                : Ux.Chip("☑ " + mark, marked, Ux.Id(from == "card" ? "pos-payment-adjust-terminal-voided" : "pos-payment-adjust-card-taken"), ToggleMark);
            RefreshState();
        }

        /// <summary>
        /// Flips the confirmation and redraws, so the chip's checked look matches marked.
        /// </summary>
        internal void ToggleMark()
        {
            marked = !marked;
            RefreshCard();
        }

        /// <summary>
        /// Typing in either input only reruns RefreshState; the chips are not rebuilt.
        /// </summary>
        internal void OnFirstInputChanged(object sender, TextChangedEventArgs e)
        {
            RefreshState();
        }

        internal void OnSecondInputChanged(object sender, TextChangedEventArgs e)
        {
            RefreshState();
        }

        internal string RecordLabel(AdjustRecord record)
        {
            // Built as source label, an arrow, target label, then ToAmount formatted by Ux.Price
            // with the card's money setting.
            return $"{t.MethodLabel(record.FromMethod)} → {t.MethodLabel(record.ToMethod)} {Ux.Price(record.ToAmount, money)}";
        }

        internal bool PassesPrecheck()
        {
            string? refusalCode = PosPaymentAdjust.Precheck(CurrentGiven(), CurrentInput(null));
            // The card passes only when there is no refusal code and UnmarkedCashToCard() is false. If UnmarkedCashToCard() is
            // true with no refusal code, the banner falls back to the manual card-to-cash code.
            if (refusalCode == null && !UnmarkedCashToCard())
                return true;
            // The probe is passed only when isRu is set; otherwise null. On a pass this method
            // leaves refusal.Content as it was.
            refusal.Content = view.AdjustRefusalBanner(refusalCode ?? "adjust.manual_card_to_cash", settings, isRu ? probe : null);
            return false;
        }
    }

    /// <summary>
    /// Its fields are filled in by whoever creates it. The async members only forward to the
    /// controller or fiscal ops, adding locationId.
    /// </summary>
    private class PaymentAdjustSend
    {
        public PaymentAdjustDebt? debt;
        public PaymentAdjustAttempt attempt = null!;
        public OrderTakingView view = null!;
        public string locationId = "";
        public PosPaymentAdjustTexts t = null!;

        internal void SaveAttempt(bool tried)
        {
            // With no debt record there is nothing to update, so the attempt is not stored.
            if (debt is null)
                return;
            // With() returns a new record. It replaces the field before being saved, so the next
            // save builds on this one.
            debt = debt.With(attempt, DateTimeOffset.UtcNow, tried);
            view.Ctl.SavePaymentAdjustDebt(debt);
        }

        internal Task<JsonObject> LoadOrderAsync(string id, CancellationToken ct)
        {
            return view.Ctl.PaymentAdjustOrderAsync(locationId, id, ct);
        }

        internal Task<bool> SendAsync(string id, JsonObject op, CancellationToken ct)
        {
            return view.Ctl.PaymentAdjustSendAsync(locationId, id, op, ct);
        }

        internal Task<AdjustCorrectionOutcome> CorrectionAsync(JsonObject body, CancellationToken ct)
        {
            return PosPaymentAdjustFiscalOps.CorrectionAsync(view.Session.FiscalOps, locationId, body, ct);
        }

        internal void OnAdjustProgress(int step)
        {
            // Step 0 shows a flash without saving. Every later step first stores the attempt with
            // tried = false.
            if (step > 0)
                SaveAttempt(false);
            view.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Mapping: 0 → RuPrinting1 and 1 → RuPrinting2. Any other step shows Loading while
                // attempt.Pair is null, else RuSending. Pair is read when the queued action runs,
                // not when the step arrives.
                string text = step switch
                {
                    0 => t.RuPrinting1,
                    1 => t.RuPrinting2,
                    _ => attempt.Pair == null ? t.Loading : t.RuSending,
                };
                view.Session.ShowFlash(text);
            }));
        }

        internal DispatcherOperation ReloadReceipts(Task previous)
        {
            // Queues the receipts reload on the view's dispatcher. The operation's result is the
            // Task returned by LoadAsync.
            return view.Dispatcher.BeginInvoke(new Func<Task>(() => view._shell.Models.Receipts.LoadAsync()));
        }
    }

    /// <summary>
    /// Each reason is a (key, label) pair. picked holds the chosen key, or null before any click.
    /// </summary>
    private sealed class DrawerReasonChips
    {
        public ContentControl chips = null!;
        public PosPcCommandTexts t = null!;
        public (string, string)[] reasons = [];
        public string? picked;

        internal void Refresh()
        {
            chips.Content = Ux.Segmented(Ux.Id("pos-drawer-reason"), t.DrawerReason, [.. reasons.Select(ReasonChip)]);
        }

        /// <summary>
        /// Returns the label, whether this key is picked, and a click action. Unlike the payment
        /// reason chips, clicking the picked chip again keeps it picked.
        /// </summary>
        internal (string, bool, Action) ReasonChip((string, string) r)
        {
            return (r.Item2, r.Item1 == picked, () =>
            {
                picked = r.Item1;
                Refresh();
            });
        }

        internal bool IsPicked((string, string) r)
        {
            return r.Item1 == picked;
        }
    }

    private sealed class PriceCheck
    {
        public StackPanel results = null!;
        public TextBox input = null!;
        public OrderTakingView view = null!;
        public PosPcCommandTexts t = null!;

        internal void Refresh()
        {
            results.Children.Clear();
            // A blank or whitespace-only query leaves the results empty, because they were cleared
            // just above.
            var q = input.Text.Trim();
            if (q.Length == 0) return;
            // Asks for at most 8 items; hits.More tells whether more matched, and the caption
            // below reuses the same 8.
            var hits = PosPcCommands.PriceLookup(view._ui.Categories, q, 8);
            if (hits.Items.Count == 0)
            {
                results.Children.Add(Ux.Group("pos-price-check-not-found",
                    Ux.Muted(PosPcCommandTexts.Fill(t.PriceNotFound, "q", q)), null));
                return;
            }

            foreach (var item in hits.Items)
            {
                var head = Ux.Column(0, Ux.Text(item.Name, "Garvora.Text.Body", null, true, true));
                // Items TakingScreen reports as disabled get a stop caption in the danger tone
                // under their name.
                if (TakingScreen.IsDisabled(item, view._ui))
                    head.Children.Add(Toned(Ux.Caption(t.PriceStopped), "Pos.DangerText"));
                results.Children.Add(Ux.Group("pos-price-check-item-" + item.Id,
                    Ux.Split(head, Ux.Text(Ux.Price(item.Price, view._ui.Currency), "Pos.Text.Price", null, false, false)), item.Name));
            }

            if (hits.More)
                results.Children.Add(Ux.Caption(PosPcCommandTexts.Fill(t.PriceMore, "n", 8.ToString(CultureInfo.CurrentCulture))));
        }

        internal void OnInputChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Returns UIElement.Focus's result, which is false when the box could not take focus.
        /// </summary>
        internal bool FocusInput()
        {
            return input.Focus();
        }
    }

    private partial class PrintLogState
    {
        /// <summary>
        /// Holds the OpIds of failed prints ticked for a bulk retry.
        /// </summary>
        public HashSet<string> selected = null!;
        public PrintQueueTexts t = null!;
        public BridgeJobsClient jobs = null!;
        public OrderTakingView view = null!;
        public StackPanel bridgeBox = null!;
        public ContentControl bridgeNote = null!;
        public StackPanel failBox = null!;
        public PrintFailureLog log = null!;
        public Button retrySelected = null!;
        public bool retrying;
        public ContentControl failNote = null!;

        internal void RetrySelected()
        {
            // Copies the set into an array first, so rows ticked or pruned later do not change
            // this run. The task is discarded, so this call does not wait for it.
            _ = RetryFailedAsync([.. selected]);
        }

        internal string AtTime(DateTimeOffset at)
        {
            // The local time uses the current culture's short time pattern ("t").
            return PrintQueueTexts.Fill(t.AtTime, "time", at.ToLocalTime().ToString("t", CultureInfo.CurrentCulture));
        }

        internal string KindLabel(PrintPaperKind kind)
        {
            return kind switch
            {
                PrintPaperKind.Precheck => t.KindPrecheck,
                PrintPaperKind.ShiftSlip => t.KindShiftSlip,
                PrintPaperKind.ReceiptCopy => t.KindReceiptCopy,
                PrintPaperKind.Writeoff => t.KindWriteoff,
                _ => t.KindOther,
            };
        }

        internal async Task CancelJobAsync(string opId)
        {
            // Uses the session's Life token. Each cancel outcome gets its own note; any value not
            // listed falls back to CancelFailed.
            BridgeJobCancel result = await jobs.CancelAsync(opId, view.Session.Life);
            string note = result switch
            {
                BridgeJobCancel.Cancelled => t.Cancelled,
                BridgeJobCancel.Printing => t.CancelPrinting,
                BridgeJobCancel.Gone => t.CancelGone,
                _ => t.CancelFailed,
            };
            // Only Failed shows the error tone; every other outcome shows a neutral note. The
            // bridge list is then reloaded whatever the outcome.
            ShowNote(bridgeNote, note, result == BridgeJobCancel.Failed ? BannerTone.Error : BannerTone.Neutral, Ux.Id("pos-print-queue-note"));
            await ReloadBridgeAsync();
        }

        internal void RenderFailures()
        {
            var scope = new FailedPrints();
            scope.panel = this;
            failBox.Children.Clear();
            scope.items = log.Items;
            // Drops ticked OpIds for which scope.IsGone is true, so the count below matches what
            // is listed.
            selected.RemoveWhere(scope.IsGone);
            // Bulk retry is enabled only when no retry is running and something is ticked. It is
            // shown only when more than one failure is listed.
            retrySelected.IsEnabled = !retrying && selected.Count > 0;
            retrySelected.Visibility = scope.items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            if (scope.items.Count == 0)
            {
                failBox.Children.Add(Ux.Group("pos-print-queue-failed-empty", Ux.Muted(t.FailedEmpty), null));
                return;
            }

            var list = Ux.Column(4);
            foreach (var failure in scope.items)
            {
                var row = new FailedPrintRow();
                row.rows = scope;
                // The caption is joined with " · " only when it is not blank, for example
                // "Precheck · Table 4".
                string title = KindLabel(failure.Kind) + (string.IsNullOrWhiteSpace(failure.Caption) ? "" : " · " + failure.Caption);
                var body = Ux.Column(0,
                    Ux.Text(title, "Garvora.Text.Body", null, true, true),
                    Ux.Caption(AtTime(failure.At) + " · " + failure.Reason));
                // The attempts line appears only after a repeat: a failure with Attempts = 1 shows
                // none.
                if (failure.Attempts > 1)
                    body.Children.Add(Ux.Caption(PrintQueueTexts.Fill(t.Attempts, "n", failure.Attempts.ToString(CultureInfo.CurrentCulture))));
                if (!failure.RetrySafe)
                    body.Children.Add(Toned(Ux.Caption(t.MayHavePrinted), "Pos.WarningText"));
                // Set before the actions are built, since the tick chip's checked state looks up
                // this OpId.
                row.opId = failure.OpId;
                var actions = Ux.Row(
                    Ux.Chip("✓", selected.Contains(row.opId), Ux.Id("pos-print-queue-failed-select"), row.Toggle),
                    Ux.Button(t.Retry, Ux.Id("pos-print-queue-retry"), row.Retry, ButtonKind.Tonal, !retrying),
                    Ux.Button(t.Dismiss, Ux.Id("pos-print-queue-dismiss"), row.Dismiss, ButtonKind.Quiet, !retrying));
                list.Children.Add(Ux.Group("pos-print-queue-failed-item", Ux.Split(body, actions), title));
            }
            failBox.Children.Add(Ux.Group("pos-print-queue-failed", list, null));
        }

        internal void ScheduleRender()
        {
            // Queued at Background priority, so the redraw runs after the dispatcher's
            // higher-priority work.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RenderFailures));
        }

        /// <summary>
        /// Event-handler entry point that starts a reload of the bridge job list.
        /// </summary>
        internal async void OnReload(object? sender, EventArgs e)
        {
            await ReloadBridgeAsync();
        }
    }
}
