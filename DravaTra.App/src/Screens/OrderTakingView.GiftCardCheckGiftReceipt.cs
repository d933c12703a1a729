/*
 * Two order-taking flows live here: checking a gift card number before value is loaded onto it,
 * and a drawer that builds a gift receipt from an earlier sale. The card check normalizes the
 * input, rejects malformed numbers locally, and otherwise asks the model for a load mode,
 * rendering before and after the await so a busy state shows; a scan feeds it only while the model
 * has no result. The drawer keeps the loaded receipt, its remaining quantities and the chosen
 * per-line quantities, and each change here ends in Refresh, which rebuilds the content and
 * recomputes the primary button. Receipt loads are numbered so an older, slower load cannot
 * overwrite a newer one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;
using Garvora.Scan;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private sealed partial class GiftCardLoadCheck
    {
        internal async Task checkAsync(string raw)
        {
            string normalized = DravaTra.Money.GiftCardLoad.PosGiftCardLoad.Normalize(raw);
            // Both the error and the previous card are cleared first, so a stale result is never
            // shown beside a new number.
            checkError = null;
            checkedCard = null;
            if (!DravaTra.Money.GiftCardLoad.PosGiftCardLoad.IsCardNumber(normalized))
            {
                // Malformed numbers get a Blocked mode tagged "invalid" without any lookup, so the
                // view shows a result instead of the offline error.
                checkedCard = (normalized, new DravaTra.Money.GiftCardLoad.GiftCardLoadMode.Blocked("invalid"));
                Render();
                return;
            }

            // The busy flag is rendered before the await so the UI shows the check in progress
            // during the lookup.
            checking = true;
            Render();

            try
            {
                DravaTra.Money.GiftCardLoad.GiftCardLoadMode mode
                    = await model.LookupAsync(location.Id, normalized);
                checkedCard = (normalized, mode);
                if (mode.Kind != null)
                {
                    // Success opens the amount step: put the keyboard in the amount box at once.
                    _ = view.Dispatcher.BeginInvoke(new Func<bool>(() => amount.Focus()));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown instead of being logged or shown as offline; the
                // finally block still clears the busy flag.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown as the offline message, and checkedCard
                // stays null from the reset above.
                view.Session.Log.Warn("giftcard-load", "lookup", ex);
                checkError = t.ErrOffline;
            }
            finally
            {
                // This runs on success, failure and cancellation alike, so checking never stays
                // true after a lookup ends.
                checking = false;
                Render();
            }
        }
    }

    /// <summary>
    /// Carries one scan event and the card check it belongs to, so the scan can be applied later
    /// through Apply.
    /// </summary>
    private sealed class ScanCapture
    {
        public ScanEvent e = default!;
        public GiftCardLoadCheck owner = default!;

        internal void Apply()
        {
            // Once the model holds a result, further scans are ignored and do not restart the
            // check.
            if (owner.model.Result.Value is not null)
            {
                return;
            }

            // The box is filled before StartCheck reads it back, so the shown number and the
            // checked number match.
            owner.number.Text = DravaTra.Scan.PosScanInput.CodeOf(e);
            owner.StartCheck(owner.number.Text);
        }
    }

    private sealed partial class GiftReceiptDrawer
    {
        public PosGiftReceiptTexts t = default!;
        public string receiptId = default!;
        public OrderTakingView view = default!;
        public Receipt? receipt;
        public IReadOnlyDictionary<int, double>? remaining;
        public GiftReceiptPrefs prefs = default!;
        /// <summary>
        /// Chosen quantities keyed by line Idx; a line with no entry counts as fully picked in
        /// LineRow.
        /// </summary>
        public Dictionary<int, double> qty = default!;
        public LocationInfo location = default!;
        /// <summary>
        /// Raised by each LoadAsync; a load whose number no longer matches this drops its result.
        /// </summary>
        public int loadSeq;
        public bool loading;
        /// <summary>
        /// Set when a typed number finds no receipt and cleared by the next edit of the pick box.
        /// </summary>
        public bool pickError;
        public TextBox pick = default!;
        public ContentControl host = default!;
        public TextBox days = default!;
        public GarvoraDialog dialog = default!;
        public bool busy;

        /// <summary>Lines of the current receipt that can still be put on a gift receipt.</summary>
        internal IReadOnlyList<GiftReceiptLine> AvailableLines()
        {
            Receipt? r = receipt;
            // A missing or not-allowed receipt yields an empty list, so nothing can be picked and
            // the primary button stays off.
            return r is not null && PosGiftReceipt.Allowed(r)
                   ? PosGiftReceipt.Lines(r, remaining)
                   : [];
        }

        internal IReadOnlyList<GiftReceiptLine> PickedLines()
        {
            return PosGiftReceipt.Pick(AvailableLines(), qty);
        }

        internal void Refresh()
        {
            host.Content = BuildContent();
            // Primary is enabled only when nothing is being issued, the receipt is allowed and at
            // least one line is picked.
            dialog.IsPrimaryEnabled = !busy && PosGiftReceipt.Allowed(receipt) && PickedLines().Count > 0;
        }

        /// <summary>Loads a receipt by typed number or code; a null text loads the stored receipt.
        /// Only the latest load may change the page.</summary>
        internal async Task LoadAsync(string? raw)
        {
            // Example: load A gets 1, then load B gets 2; if A returns last, 1 differs from 2 and
            // A leaves the page alone. A null text passes receiptId so the stored receipt is
            // fetched.
            int seq = ++loadSeq;
            loading = true;
            Refresh();

            (Receipt? found, IReadOnlyDictionary<int, double>? left, bool lastFailed)
                = await view.LoadGiftReceiptAsync(location.Id, raw, raw == null ? receiptId : null);
            if (seq != loadSeq)
            {
                return;
            }

            loading = false;
            if (lastFailed)
            {
                view.Session.ShowFlash(PosAppStrings.ServiceLastReceiptLoadFailed);
            }

            // A typed number with no match keeps the current receipt and flags the error; a
            // stored-receipt load with no match instead clears the receipt below.
            if (raw != null && found is null)
            {
                pickError = true;
                Refresh();
                return;
            }

            if (raw != null)
            {
                // A successful typed lookup empties the pick box.
                pick.Text = "";
            }

            pickError = false;
            // Picks are cleared only when the receipt identity changes, so reloading the same
            // receipt keeps them.
            if (found?.Id != receipt?.Id)
            {
                qty.Clear();
            }

            receipt = found;
            remaining = left;
            Refresh();
        }

        internal UIElement LineRow(GiftReceiptLine l)
        {
            GiftLineRow row = new GiftLineRow();
            row.drawer = this;
            row.l = l;
            // Without a stored choice the line starts picked at its full quantity.
            row.cur = qty.TryGetValue(l.Idx, out double q) ? q : l.Qty;
            string line = string.IsNullOrEmpty(l.Options) ? l.Name : l.Name + "\n" + l.Options;
            string labeled = (row.cur > 0 ? "☑ " : "☐ ") + line;
            ToggleButton toggle = Ux.Chip(labeled, row.cur > 0, Ux.Id("pos-gift-receipt-line-" + l.Idx), row.Toggle);
            toggle.HorizontalAlignment = HorizontalAlignment.Stretch;
            toggle.HorizontalContentAlignment = HorizontalAlignment.Left;
            // The quantity box appears only for picked lines with more than one unit.
            if (l.Qty <= 1 || row.cur <= 0)
            {
                return toggle;
            }

            string qty2 = PosGiftReceiptTexts.Fill(t.QtyOf, "n", l.Qty.ToString("0.###", CultureInfo.CurrentCulture));
            // "0.###" keeps at most three decimals, so 2.5 shows as "2.5" and 3 as "3"; the value
            // uses invariant culture while the label uses the current one.
            row.field = Ux.Input(Ux.Id("pos-gift-receipt-qty-" + l.Idx), qty2, row.cur.ToString("0.###", CultureInfo.InvariantCulture), true, false, 4);
            row.field.Width = TopMinHeight;
            row.field.LostFocus += row.OnQtyLostFocus;
            StackPanel qtyCol = Ux.Row(row.field, Ux.Muted(qty2));
            qtyCol.VerticalAlignment = VerticalAlignment.Center;
            qtyCol.Margin = new Thickness(8, 0, 0, 0);
            return Ux.Split(toggle, qtyCol);
        }

        /// <summary>The drawer's content: receipt card, pick box, kind switcher, line toggles,
        /// validity days and the receipt code.</summary>
        internal UIElement BuildContent()
        {
            StackPanel root = Ux.Column(ArrangeDragSlop);
            if (receipt is not null)
            {
                Receipt r = receipt;
                // A timestamp without an offset is read as UTC and shown in local time; an
                // unparsable one leaves the date off.
                string issued = DateTimeOffset.TryParse(r.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset issuedAt)
                                ? " · " + issuedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
                                : "";
                // A number of zero or below is shown as a dash.
                string receiptNumber = r.Number <= 0 ? "—" : r.Number.ToString(CultureInfo.InvariantCulture);
                root.Children.Add(Ux.Group(
                    Ux.Id("pos-gift-receipt-receipt"),
                    Ux.Text(PosGiftReceiptTexts.Fill(t.ReceiptLine, "number", receiptNumber) + issued, "Garvora.Text.Body", null, true, true),
                    null));
            }
            else
            {
                root.Children.Add(Ux.Muted(loading ? t.Loading : t.NoReceipt));
            }

            // The same pick box is reused across rebuilds, and a WPF element can have only one
            // parent, so it is detached from the old panel first.
            if (pick.Parent is Panel pickParent)
            {
                pickParent.Children.Remove(pick);
            }

            DockPanel pickRow = new DockPanel { LastChildFill = true };
            Button go = Ux.Button("→", Ux.Id("pos-gift-receipt-pick-go"), PickGo, ButtonKind.Normal, !loading);
            go.Margin = new Thickness(8, 0, 0, 0);
            // Go is docked right and added before the box so LastChildFill gives the box the
            // remaining width.
            DockPanel.SetDock(go, Dock.Right);
            pickRow.Children.Add(go);
            pickRow.Children.Add(pick);
            root.Children.Add(Ux.Labeled(t.PickOther, pickRow));
            if (pickError)
            {
                root.Children.Add(Ux.Banner(t.PickNotFound, BannerTone.Error, Ux.Id("pos-gift-receipt-pick-error")));
            }

            // A receipt that is not allowed stops after the warning: no kinds, lines, days or code
            // are shown.
            if (receipt is not null && !PosGiftReceipt.Allowed(receipt))
            {
                root.Children.Add(Ux.Banner(t.NotAllowed, BannerTone.Warning, Ux.Id("pos-gift-receipt-not-allowed")));
                return root;
            }

            if (receipt is null)
            {
                return root;
            }

            List<UIElement> kinds = new List<UIElement>();
            (GiftReceiptKind Kind, string Key, string Label)[] options =
            [
                (GiftReceiptKind.Gift, "gift", "🎁 " + t.KindGift),
                (GiftReceiptKind.Exchange, "exchange", "🔁 " + t.KindExchange),
            ];
            foreach ((GiftReceiptKind kind, string key, string label) in options)
            {
                GiftKindChip choice = new GiftKindChip();
                choice.drawer = this;
                choice.k = kind;
                kinds.Add(Ux.Chip(label, prefs.Kind == choice.k, Ux.Id("pos-gift-receipt-kind-" + key), choice.Select));
            }

            root.Children.Add(Ux.Labeled(t.KindLabel, Ux.Group(Ux.Id("pos-gift-receipt-kind"), Ux.Wrap(kinds.ToArray()), t.KindLabel)));
            root.Children.Add(Ux.Caption(prefs.Kind == GiftReceiptKind.Exchange ? t.KindExchangeHint : t.KindGiftHint));
            root.Children.Add(Ux.Section(t.LinesLabel));

            IReadOnlyList<GiftReceiptLine> lines = AvailableLines();
            if (lines.Count == 0)
            {
                root.Children.Add(Ux.Group(Ux.Id("pos-gift-receipt-nothing"), Ux.Muted(t.NothingLeft), t.NothingLeft));
            }
            else
            {
                root.Children.Add(Ux.Caption(t.LinesHint));
                StackPanel list = Ux.Column(4);
                foreach (GiftReceiptLine line in lines)
                {
                    list.Children.Add(LineRow(line));
                }

                root.Children.Add(Ux.Group(Ux.Id("pos-gift-receipt-lines"), list, t.LinesLabel));
            }

            // The days box is reused like the pick box and must be detached before it is added
            // again.
            if (days.Parent is Panel daysParent)
            {
                daysParent.Children.Remove(days);
            }

            // The end date follows the issue time and the typed days; when no date results, the
            // general hint is shown.
            DateOnly? until = PosGiftReceipt.ExchangeUntil(receipt.IssuedAt, PosGiftReceipt.DaysOf(days.Text), null);
            root.Children.Add(Ux.Labeled(t.DaysLabel, days));
            root.Children.Add(Ux.Caption(until is DateOnly date
                ? PosGiftReceiptTexts.Fill(t.DaysUntil, "date", date.ToDateTime(TimeOnly.MinValue).ToString("D", CultureInfo.CurrentCulture))
                : t.DaysHint));

            // The code block appears only when a code is available for the receipt.
            string? code = PosGiftReceipt.Code(receipt);
            if (code != null)
            {
                StackPanel codeBlock = Ux.Column(2,
                    Ux.Row(
                        Ux.Muted(t.CodeLabel + ": "),
                        Ux.Group(Ux.Id("pos-gift-receipt-code"), Ux.Text(code, "Garvora.Text.Body", null, true, false), code)),
                    Ux.Caption(t.CodeHint));
                root.Children.Add(codeBlock);
            }

            return root;
        }

        internal void PickGo()
        {
            // Empty text becomes "" rather than null, so it is still a typed lookup and not a
            // stored-receipt load.
            _ = LoadAsync(pick.Text ?? "");
        }

        internal void PickKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Marking Enter handled stops it from travelling further up the event route.
            e.Handled = true;
            _ = LoadAsync(pick.Text ?? "");
        }

        internal void PickTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an edit made while the error is shown triggers a rebuild; focus and caret are
            // put back because the content is rebuilt.
            if (!pickError)
            {
                return;
            }

            pickError = false;
            Refresh();
            pick.Focus();
            pick.CaretIndex = (pick.Text ?? "").Length;
        }

        internal void DaysTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit rebuilds so the end date follows the typed days, then focus and caret are
            // restored.
            Refresh();
            days.Focus();
            days.CaretIndex = (days.Text ?? "").Length;
        }

        internal bool OnPrimary()
        {
            _ = IssueAndCloseAsync();
            // Returning false keeps the dialog open; IssueAndCloseAsync closes it once printing
            // succeeds.
            return false;
        }

        internal async Task IssueAndCloseAsync()
        {
            if (await PrintPickedAsync())
            {
                // When printing reports failure, the dialog stays open so the picks are kept.
                dialog.RequestClose(true);
            }
        }
    }
}
