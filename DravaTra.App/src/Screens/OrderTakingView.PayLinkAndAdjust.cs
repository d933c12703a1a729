/*
 * Builds the order screen's pay-by-link panel and the payment-adjust card's helpers. With no link
 * to show, the panel draws an entry form: amount, channel chips, a contact field when needed and a
 * send button. Otherwise it draws the link's status, QR code, copy button and check/cancel
 * actions. Send, check and cancel all share the busy flag. Each one returns at once if busy, sets
 * busy and re-renders so the buttons disable, awaits the controller, then clears busy and
 * re-renders in finally. A successful create or cancel writes the link into the view's _payLink
 * tuple, keyed by order id, and passes the previous link for that order to PayLinkAdopt.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Models;
using DravaTra.Money.PayLink;
using DravaTra.Money.PaymentAdjust;
using Garvora.UI;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using DravaTra.App.Ui;
using Garvora.Core.Support;
using Ux = DravaTra.App.Ui.Ux;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private sealed partial class PayLinkForm
    {
        /// <summary>
        /// Rebuilds both boxes from scratch out of the current fields, so every state change (busy,
        /// done, cancelArmed, channel) is followed by a call to Render.
        /// </summary>
        internal void Render()
        {
            PayLinkView v = LinkToShow();
            formBox.Children.Clear();
            resultBox.Children.Clear();
            // No link yet means the entry form; the return below keeps the result section from
            // being drawn as well.
            if (v is null)
            {
                formBox.Children.Add(Ux.Caption(t.Intro));
                formBox.Children.Add(Ux.Group("pos-pay-link-amount",
                    Ux.Text(PosPayLinkTexts.Fill(t.AmountLine, "amount", Ux.Price(order.TotalAmount, currency)),
                        "Garvora.Text.Title", wrap: true)));
                WrapPanel row = new();
                foreach (string c in channels)
                {
                    string cc = c;
                    ToggleButton chip = Ux.Chip(t.ChannelLabel(c), c == channel,
                        Ux.Id("pos-pay-link-channel-" + c), () => PickChannel(cc));
                    chip.Margin = new Thickness(0, 0, 6, 6);
                    row.Children.Add(chip);
                }
                formBox.Children.Add(Ux.Labeled(t.Channel, Ux.Group("pos-pay-link-channels", row, t.Channel)));
                // The contact box is added only for channels that need it; its accessible name,
                // tooltip and touch keyboard kind switch between email and phone.
                if (PosPayLink.NeedsContact(channel))
                {
                    string label = channel == "email" ? t.Email : t.Phone;
                    AutomationProperties.SetName(contact, label);
                    contact.ToolTip = channel == "email" ? t.EmailPlaceholder : t.PhonePlaceholder;
                    TouchKeyboard.SetScope(contact, channel == "email" ? TextEntryKind.Email : TextEntryKind.Phone);
                    // The label is updated only when the box's first child is a TextBlock;
                    // otherwise it keeps its old text.
                    if (contactBox.Children[0] is TextBlock lbl) lbl.Text = label;
                    formBox.Children.Add(contactBox);
                }
                // The send button is recreated on each render, so its text (Sending vs Send) and
                // enabled state follow busy.
                send = Ux.Button(busy ? t.Sending : t.Send, Ux.Id("pos-pay-link-send"),
                    () => SendAsync(), ButtonKind.Primary, enabled: !busy);
                formBox.Children.Add(send);
                SpaceRows(formBox);
                return;
            }
            string state = v.EffectiveState(DateTimeOffset.UtcNow);
            // When done is null (the link was found rather than just sent), the caption shows the
            // expiry time. After a send, "email" and "sms" pick their own text and any other
            // channel falls back to Issued.
            string caption = done is null ? PosPayLinkTexts.Fill(t.Waiting, "time", view.PayLinkTime(v.ExpiresAt))
                : done.Channel switch
                {
                    "email" => t.SentEmail,
                    "sms" => t.SentSms,
                    _ => t.Issued,
                };
            TextBlock text = Ux.Text(caption, "Garvora.Text.Body", wrap: true);
            text.TextWrapping = TextWrapping.Wrap;
            resultBox.Children.Add(Ux.Group("pos-pay-link-result", text, state));
            // Живая ссылка — QR рядом с кодом и кнопкой: гостю сканировать быстрее, чем вводить код руками.
            string url = v.Url;
            // The QR code, the link text and the copy button appear only when the link has a
            // non-empty Url.
            if (url is { Length: > 0 })
            {
                FrameworkElement qr = QrCode(url, 200, "pos-pay-link-qr");
                qr.HorizontalAlignment = HorizontalAlignment.Center;
                resultBox.Children.Add(qr);
                TextBlock link = Ux.Caption(url);
                link.TextWrapping = TextWrapping.Wrap;
                resultBox.Children.Add(Ux.Group("pos-pay-link-url", link, null));
                resultBox.Children.Add(Ux.Button(t.Copy,
                    Ux.Id("pos-pay-link-copy"),
                    () =>
                    {
                        // A clipboard failure is only logged as a warning and no flash is shown.
                        try
                        {
                            Clipboard.SetText(url);
                            view.Session.ShowFlash(t.Copied);
                        }
                        catch (Exception ex)
                        {
                            view.Session.Log.Warn("pay-link", "ссылка в буфер", ex);
                        }
                    }, ButtonKind.Normal, enabled: true));
                resultBox.Children.Add(Ux.Caption(t.QrHint));
            }
            WrapPanel acts = new();
            Button check = Ux.Button(t.Check, Ux.Id("pos-pay-link-check"),
                () => CheckAsync(), ButtonKind.Normal, enabled: !busy);
            check.Margin = new Thickness(0, 0, 6, 6);
            acts.Children.Add(check);
            Button cancel = Ux.Button(t.CancelLink, Ux.Id("pos-pay-link-cancel"),
                () => CancelLinkAsync(), ButtonKind.Danger, enabled: !busy);
            cancel.Margin = new Thickness(0, 0, 6, 6);
            acts.Children.Add(cancel);
            resultBox.Children.Add(acts);
            // cancelArmed is set by the first cancel press; the confirmation text stays visible
            // until the second press performs the cancel.
            if (cancelArmed)
            {
                resultBox.Children.Add(Ux.Group("pos-pay-link-cancel-confirm",
                    Toned(Ux.Text(t.CancelConfirm, "Garvora.Text.Body", wrap: true), "Pos.DangerText"),
                    null));
            }
            resultBox.Children.Add(Ux.Caption(t.Frozen));
            SpaceRows(resultBox);
        }

        /// <summary>
        /// These synchronous entry points start the async versions and discard the returned task.
        /// </summary>
        internal void Send()
        {
            _ = SendAsync();
        }

        internal void Check()
        {
            _ = CheckAsync();
        }

        internal void CancelLink()
        {
            _ = CancelLinkAsync();
        }

        internal async Task SendAsync()
        {
            // The busy guard stops a second send from starting while one is still in flight.
            if (busy) return;
            ShowError(null);
            // Local checks (online state, channel, contact text) run before any network call; a
            // refusal code is turned into display text.
            string? local = PosPayLink.LocalRefusal(view.Session.Network.IsOnline(), channel, contact.Text);
            if (local is not null)
            {
                ShowError(view.PayLinkRefusalText(local));
                return;
            }
            busy = true;
            Render();
            try
            {
                string? url = await view.Ctl.PayLinkOrderUrlAsync(order, view.Session.Locale, view.Session.Life);
                // The order URL may be null; the error is raised only when the view also has no
                // PayLinkServer, otherwise create goes ahead with a null url.
                if (url is null && view.PayLinkServer is null)
                {
                    ShowError(t.Error);
                    return;
                }
                // opId is reused on every send until a cancel generates a new one.
                PayLinkCall r = await view.PayLinkCall("create", order, () => view.Ctl.PayLinkCreateAsync(order, channel,
                    contact.Text, null, view.Session.Locale, url, opId, view.Session.Life));
                if (r is PayLinkCall.Refused rf)
                {
                    ShowError(view.PayLinkRefusalText(rf.Code));
                    return;
                }
                // Any result that is not Refused is treated as Ok.
                PayLinkView v = ((PayLinkCall.Ok)r).View;
                done = v;
                var st = view._payLink;
                // The previous link counts only if the stored tuple belongs to this same order.
                PayLinkView? prev = st is { } s && s.Item1 == order.OrderId ? s.Item2 : null;
                view._payLink = (order.OrderId, v, DateTime.UtcNow, false);
                view.PayLinkAdopt(order, prev, v);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                view.Session.Log.Error("pay-link", "выпуск ссылки", ex);
                ShowError(t.Error);
            }
            finally
            {
                // This also runs after the early returns above, so busy is always cleared and the
                // form redrawn.
                busy = false;
                Render();
            }
        }

        internal async Task CheckAsync()
        {
            if (busy) return;
            busy = true;
            Render();
            try
            {
                await view.PayLinkRefreshAsync(order);
                var st = view._payLink;
                // current is replaced only when the refreshed tuple is for this order; otherwise
                // the last known link is kept.
                current = st is { } s && s.Item1 == order.OrderId ? s.Item2 : current;
                if (current?.State == "paid")
                {
                    // A paid link closes the dialog with a true result.
                    dlg?.RequestClose(true);
                }
                else if (current is { } dead && dead.EffectiveState(DateTimeOffset.UtcNow) != "active")
                {
                    // Clearing done reverts the caption to the waiting text; the error then says
                    // whether the link expired or was cancelled.
                    done = null;
                    ShowError(dead.EffectiveState(DateTimeOffset.UtcNow) == "expired" ? t.WaitingExpired : t.WaitingCancelled);
                }
            }
            finally
            {
                busy = false;
                Render();
            }
        }

        internal async Task CancelLinkAsync()
        {
            if (busy) return;
            // Cancelling takes two presses: the first only arms the confirmation and re-renders.
            if (!cancelArmed)
            {
                cancelArmed = true;
                Render();
                return;
            }
            cancelArmed = false;
            busy = true;
            Render();
            try
            {
                PayLinkCall r = await view.PayLinkCall("cancel", order, () =>
                    view.Ctl.PayLinkCancelAsync(order, view.Session.Life));
                if (r is PayLinkCall.Refused rf)
                {
                    ShowError(view.PayLinkRefusalText(rf.Code));
                    return;
                }
                PayLinkView v = ((PayLinkCall.Ok)r).View;
                var st = view._payLink;
                PayLinkView? prev = st is { } s && s.Item1 == order.OrderId ? s.Item2 : null;
                view._payLink = (order.OrderId, v, DateTime.UtcNow, false);
                current = v;
                done = null;
                // A fresh opId after cancel makes the next send a new create operation rather than
                // a repeat of the old one.
                opId = PosPayLink.NewOpId();
                view.Session.ShowFlash(t.Cancelled);
                view.PayLinkAdopt(order, prev, v);
            }
            finally
            {
                busy = false;
                Render();
            }
        }

        internal void OnContactChanged(object? sender, TextChangedEventArgs e)
        {
            // Any edit to the contact text clears the shown error.
            ShowError(null);
        }
        internal bool MarkClosed(Task<bool> task)
        {
            // The task is ignored; open is set to false and that false is returned.
            return open = false;
        }
    }

    private sealed partial class PaymentAdjustCard
    {
        internal bool IsSameOrder(PaymentAdjustDebt d)
        {
            return d.OrderId == this.orderId;
        }

        /// <summary>
        /// The order is loaded in the scope of the card's location id.
        /// </summary>
        internal Task<JsonObject> LoadOrderAsync(string? id, CancellationToken ct)
        {
            return this.owner.Ctl.PaymentAdjustOrderAsync(this.loc.Id, id, ct);
        }

        internal double Left()
        {
            // Computed from the order's tenders and adjustments for the current source method.
            return PosPaymentAdjust.Left(this.order.Tenders, this.order.Adjustments, this.@from);
        }

        internal AdjustGiven Given()
        {
            AdjustGiven obj = new AdjustGiven
            {
                Country = this.country,
                Online = this.owner.Session.Network.IsOnline(),
                Today = OrderTakingView.AdjustDayOf(null),
                CurrentShiftId = this.shiftId,
                Settings = this.raw,
                Operator = this.op
            };
            AdjustKkt kkt;
            // When isRu is false the KKT value is fixed. When it is true, the probe's Kkt is used,
            // or (null, false, false) if there is no probe.
            if (!this.isRu)
            {
                kkt = new AdjustKkt(null, true, false);
            }
            else
            {
                kkt = this.probe?.Kkt ?? new AdjustKkt(null, false, false);
            }
            obj.Kkt = kkt;
            obj.Order = this.order;
            return obj;
        }

        internal AdjustInput Input(AdjustApprover? approver = null)
        {
            // ParseAmount may yield NaN for bad text; Refresh treats NaN as an invalid amount.
            return new AdjustInput(this.@from, this.to, PosPaymentAdjust.ParseAmount(this.amount.Text), this.code, this.reasonText.Text, this.marked, approver);
        }

        internal bool IsUnmarkedCashToCard()
        {
            // For example, from "cash" to "card" with marked false returns true, and Refresh then
            // keeps the primary button disabled.
            return this.@from == "cash" && this.to == "card" && !this.marked;
        }

        /// <summary>
        /// Clears any refusal and recomputes the left-amount hint before checking the dialog's
        /// primary button.
        /// </summary>
        internal void Refresh()
        {
            this.refusal.Content = null;
            this.leftText.Text = PosPaymentAdjustTexts.Fill(this.t.LeftHint, "amount", Ux.Price(this.Left(), this.money));
            if (this.dlg is not null)
            {
                // The button is enabled only when the amount parses, a target is chosen, a code is
                // set, and the move is not an unmarked cash-to-card.
                this.dlg.IsPrimaryEnabled = !double.IsNaN(PosPaymentAdjust.ParseAmount(this.amount.Text)) && this.to.Length > 0
                    && this.code is not null && !this.IsUnmarkedCashToCard();
            }
        }

        /// <summary>
        /// Compared against a debt's OrderId by IsSameOrder.
        /// </summary>
        public string orderId;

        public OrderTakingView owner;

        public LocationInfo loc;

        public AdjustOrder order;

        /// <summary>
        /// Source method, used by Left and Input; "cash" combined with to "card" needs marked.
        /// </summary>
        public string from;

        public string country;

        public string? shiftId;

        public JsonNode? raw;

        public AdjustOperator op;

        public bool isRu;

        public AdjustKktProbe? probe;

        /// <summary>
        /// Target method; an empty string counts as not chosen and keeps the primary button
        /// disabled.
        /// </summary>
        public string to;

        public TextBox amount;

        /// <summary>
        /// Must be non-null before the primary button can be enabled.
        /// </summary>
        public string? code;

        public TextBox reasonText;

        public bool marked;

        public ContentControl refusal;

        public TextBlock leftText;

        public PosPaymentAdjustTexts t;

        public string money;

        /// <summary>
        /// May be null; Refresh skips the button update in that case.
        /// </summary>
        public GarvoraDialog dlg;

        public IReadOnlyList<string> sources;

        public ContentControl fromHolder;

        public ContentControl toHolder;

        public PosPaymentAdjustSettings settings;

        public ContentControl reasonHolder;

        public ContentControl markHolder;
    }
}
