/*
 * Adds the lifecycle command handler and the layaway dialogs to the order-taking screen.
 * LayawayNewAsync turns the current ticket into a layaway and records the first deposit.
 * LayawayManageAsync shows the totals and the payments made so far; its buttons only record an
 * action and close the modal, and the action runs after it closes. LayawayCancelAsync confirms the
 * cancellation, obtains refund approval and a shift when money was already paid, and then reports
 * the outcome. LayawayListAsync lists open layaways, and LayawayCancelGuard sends an action on a
 * layaway order to that layaway. The returned strings "list" and "again", or null, tell the caller
 * which modal to show next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Money.Layaway;
using DravaTra.OrderLifecycle;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Expression-bodied, so the text set is looked up again for the current session locale each
    /// time it is read.
    /// </summary>
    private PosLifecycleTexts Life => PosLifecycleTexts.ForLocale(Session.Locale);

    /// <summary>
    /// A new handler is built on each call from four callbacks: facts, label, run and hint.
    /// </summary>
    private PosCommandHandler LifecycleCommands() => new PosCommandHandler(
        LifecycleFacts,
        LifecycleLabel,
        LifecycleRun,
        LifecycleHint);

    /// <summary>
    /// Marks the context as coming from this screen, then adds facts from the UI state, the count
    /// returned by Ctl.ReopenCandidates(40) and the manager flag.
    /// </summary>
    private PosCommandContext LifecycleFacts(PosCommandContext c)
        => PosLifecycleCommands.WithFacts(
            c.With("life.screen", true), _ui,
            Ctl.ReopenCandidates(40).Count, LifecycleManager);

    /// <summary>Менеджер — по роли вошедшего пользователя либо по роли
    /// оператора.</summary>
    private bool LifecycleManager =>
        PosLifecycleCommands.IsManagerRole(Session.Me.Value?.Role)
        || PosLifecycleCommands.IsManagerRole(Session.Operator.Value.Operator?.Role);

    /// <summary>Новый предзаказ из текущего чека: покупатель, срок, депозит и
    /// способ оплаты. Без готовой фискальной части создание заблокировано.
    /// Возвращает "list", если выбран переход к списку предзаказов.</summary>
    private async Task<string?> LayawayNewAsync(LayawayState st)
    {
        // t is the localized layaway text set used for every label, hint and toast below.
        var t = Lay.T;
        // A ticket with partial payments cannot become a layaway, so the method shows a hint and
        // returns without opening the modal.
        if (st.HasPartials)
        {
            Session.ShowFlash(t.HintPartials);
            return null;
        }
        // Today is read once, so the default due date and the later validation use the same day.
        var today = Lay.Today;
        var b = _ui.Customer;
        // Name and phone are prefilled from the customer attached to the ticket, or left empty;
        // the last argument is the maximum length (120, 32, 10, 16 and 300 characters).
        var name = Ux.Input(Ux.Id("pos-layaway-name"), t.CustomerName,
            b?.Name ?? "", false, false, 120);
        var phone = Ux.Input(Ux.Id("pos-layaway-phone"), t.CustomerPhone,
            b?.Phone ?? "", false, false, 32);
        // The due date defaults to 30 days after today, as produced by PosLayaways.AddDays.
        var until = Ux.Input(Ux.Id("pos-layaway-until"), t.Until,
            PosLayaways.AddDays(today, 30),
            false, false, 10);
        var deposit = Ux.Input(Ux.Id("pos-layaway-deposit"), t.Deposit, "",
            false, true, 16);
        // The method closure below both reads and writes this local, so the cash/card choice
        // survives until the deposit is posted.
        string method = "cash";
        var note = Ux.Input(Ux.Id("pos-layaway-note"), t.Note, "", false, false, 300);
        var error = LayError();
        // The list tab sets this before closing with false, which tells a tab switch apart from
        // the Close button, since both give a false result.
        bool goList = false;
        var open = LayawayRows();
        // Declared before the lambdas that capture it; they use ?. because the dialog is only
        // assigned further down.
        GarvoraDialog? dlg = null;
        var body = Ux.Column(8);
        body.Children.Add(LayawayTabs("ticket", open.Count, true,
            () => { }, () => { goList = true; dlg?.RequestClose(false); }));
        var intro = Ux.Caption(t.Intro);
        intro.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(intro);
        body.Children.Add(Ux.Group("pos-layaway-total", Ux.Split(
            Ux.Text(t.Total, "Garvora.Text.Body"),
            Ux.Text(LayMoney(st.Total), "Garvora.Text.Body", null, true, false)), t.Total));
        // Without a ready fiscal part, a warning is shown and the Create button is disabled
        // through IsPrimaryEnabled.
        if (!st.FiscalReady)
        {
            body.Children.Add(Ux.Banner(t.HintRuNoPrepay, BannerTone.Warning,
                Ux.Id("pos-layaway-ru-no-prepay")));
        }
        body.Children.Add(Ux.Section(t.CustomerName));
        body.Children.Add(name);
        body.Children.Add(Ux.Section(t.CustomerPhone));
        body.Children.Add(phone);
        body.Children.Add(Ux.Section(t.Until));
        body.Children.Add(until);
        body.Children.Add(Ux.Caption(t.UntilHint));
        body.Children.Add(Ux.Section(t.Deposit));
        body.Children.Add(deposit);
        body.Children.Add(Ux.Caption(t.DepositHint));
        body.Children.Add(Ux.Section(t.Method));
        body.Children.Add(LayawayMethod(Ux.Id("pos-layaway-method-cash"),
            Ux.Id("pos-layaway-method-card"), () => method, m => method = m));
        body.Children.Add(Ux.Section(t.Note));
        body.Children.Add(note);
        body.Children.Add(error);
        // Сумма депозита фиксируется при проверке, до первых await.
        long depositMinor = 0;
        // The dialog is built after the body, so the tab and BeforePrimary closures capture inputs
        // that already exist.
        dlg = new GarvoraDialog
        {
            Title = t.TitleNew,
            Content = new ScrollViewer
            {
                Content = body,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 620,
            },
            PrimaryText = t.Create,
            SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-layaway-create"),
            SecondaryTestId = Ux.Id("pos-layaway-close"),
            IsPrimaryEnabled = st.FiscalReady,
            BeforePrimary = () =>
            {
                // Runs when Create is pressed: it parses the deposit into minor units, validates
                // the name, the trimmed date, the deposit against the ticket total and today, and
                // writes the error text or clears it. The returned bool says whether creation may
                // proceed.
                depositMinor = PosLayaways.ParseMinor(deposit.Text);
                var err = PosLayaways.ValidateDraft(name.Text, until.Text.Trim(),
                    depositMinor, PosLayaways.ToMinor(st.Total), today);
                ShowLayError(error, err == LayawayError.None ? ""
                    : PosLayaways.ErrorText(t, err));
                return err == LayawayError.None;
            },
        };
        // A false result covers both Close and the list tab; goList tells them apart.
        var result = await GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-layaway-modal"));
        if (!result)
        {
            return goList ? "list" : (string?)null;
        }
        // The shift is looked up only after the modal closes. Without an open shift nothing is
        // created and the method returns null.
        var shift = await Lay.ShiftIdAsync(st.LocationId);
        if (shift == null)
        {
            Session.ShowFlash(t.ErrShift);
            return null;
        }
        // The creation time is formatted in UTC as ISO-8601 with milliseconds and a trailing Z,
        // using the invariant culture. The operator id comes from the audit and may be null.
        var lay = PosLayaways.New(until.Text.Trim(), name.Text, phone.Text, note.Text,
            _shell.Models.Operator.BuildAudit(null)?.Operator?.Sub,
            DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
        // true marks this as the first deposit of a new layaway; depositMinor is the value fixed
        // during validation.
        var res = await LayawayDepositAsync(st, lay, true, depositMinor, method, shift);
        // Both Ok == true and a non-null Result are required; otherwise the method returns null
        // and the ticket is kept.
        if (res is not { Ok: true, Result: { } r })
        {
            return null;
        }
        var hold = PosLayaways.HoldText(t, r.Layaway.Hold);
        // The toast fills in the name and the formatted due date. The hold text is appended only
        // when the hold is non-null, is not "held", and HoldText returns text for it.
        Session.ShowFlash($"{PosLayawayTexts.Fill(PosLayawayTexts.Fill(t.CreatedToast, "name", lay.CustomerName), "date", LayDay(lay.Until))}{(r.Layaway.Hold is not null and not "held" && hold != null ? " · " + hold : "")}");
        // After success the current ticket is replaced by a new empty one.
        _taking.NewTicket();
        return null;
    }

    /// <summary>Управление предзаказом: одна модалка — оплата, доплата,
    /// перенос срока, отмена. После операции возвращает "again" — модалку
    /// открывают снова с новыми данными.</summary>
    private async Task<string?> LayawayManageAsync(LayawayState st)
    {
        var t = Lay.T;
        // The manage flow works on st.Active and uses its fields without a null check.
        var lay = st.Active;
        var today = Lay.Today;
        var money = st.Money;
        // Records which inner button closed the modal. An empty string means Close or a dismissal,
        // which ends in the default branch.
        string action = "";
        GarvoraDialog? dlg = null;
        // DueText returns both the label and an overdue flag; the flag picks the pill tone below.
        var (dueLabel, overdue) = PosLayaways.DueText(t, lay.Until, today);

        var info = Ux.Row(Ux.Text(lay.CustomerName, "Garvora.Text.Body", bold: true));
        if (!string.IsNullOrEmpty(lay.CustomerPhone))
        {
            info.Children.Add(Ux.Caption($"  {lay.CustomerPhone}"));
        }
        // Просроченный срок — пилюля ошибки, иначе нейтральная.
        var due = overdue
            ? Ux.Pill($"{LayDay(lay.Until)} · {dueLabel}", BannerTone.Error, Ux.Id("pos-layaway-due"))
            : NeutralPill($"{LayDay(lay.Until)} · {dueLabel}", Ux.Id("pos-layaway-due"));
        due.Margin = new Thickness(8, 0, 0, 0);
        info.Children.Add(due);

        var body = Ux.Column(8);
        body.Children.Add(LayawayTabs("ticket", LayawayRows().Count, true,
            () => { }, () => { action = "list"; dlg?.RequestClose(false); }));
        body.Children.Add(Ux.Group("pos-layaway-manage", info, lay.CustomerName));
        if (!string.IsNullOrEmpty(lay.Note))
        {
            body.Children.Add(Ux.Caption(lay.Note));
        }
        // Amounts are kept in minor units and divided by 100.0 for display; for example, 12345 is
        // shown as 123.45.
        body.Children.Add(Ux.Split(
            Ux.Text(t.Total, "Garvora.Text.Body"),
            Ux.Text(LayMoney(money.TotalMinor / 100.0), "Garvora.Text.Body", null, true, false)));
        body.Children.Add(Ux.Group("pos-layaway-paid", Ux.Split(
            Ux.Text(t.Paid, "Garvora.Text.Body"),
            Ux.Text(LayMoney(money.PaidMinor / 100.0), "Garvora.Text.Body", null, true, false)), t.Paid));
        body.Children.Add(Ux.Group("pos-layaway-remaining", Ux.Split(
            Ux.Text(t.Remaining, "Garvora.Text.Body"),
            Ux.Text(LayMoney(money.RemainingMinor / 100.0), "Garvora.Text.Body", null, true, false)), t.Remaining));
        var hold = PosLayaways.HoldText(t, lay.Hold);
        if (hold != null)
        {
            body.Children.Add(Ux.Caption(hold));
        }
        if (st.Advances.Count > 0)
        {
            body.Children.Add(Ux.Section(t.Payments));
            foreach (var a in st.Advances)
            {
                // Keeps only the first 10 characters, the date part of the timestamp, when the
                // string is at least that long.
                var when = a.PaidAt.Length >= 10 ? a.PaidAt[..10] : a.PaidAt;
                // Any method other than "card" is shown as cash.
                var kind = a.Method == "card" ? t.Card : t.Cash;
                // A refunded payment gets a mark whenever RefundedBy is set.
                var extra = string.IsNullOrEmpty(a.RefundedBy) ? "" : $" · {t.RefundedMark}";
                body.Children.Add(Ux.Split(
                    Ux.Caption($"{LayDay(when)} · {kind}{extra}"),
                    Ux.Text(LayMoney(a.Amount), "Garvora.Text.Body", null, false, false)));
            }
        }
        var payAmount = Ux.Input(Ux.Id("pos-layaway-pay-amount"), t.PayAmount, "",
            false, true, 16);
        string payMethod = "cash";
        var error = LayError();
        long payMinor = 0;
        body.Children.Add(Ux.Section(t.PayMore));
        body.Children.Add(payAmount);
        body.Children.Add(LayawayMethod(Ux.Id("pos-layaway-pay-cash"),
            Ux.Id("pos-layaway-pay-card"), () => payMethod, m => payMethod = m));
        // The amount is parsed when the button is clicked, before the modal closes, so the input
        // is read while it still exists. The button is disabled when the fiscal part is not ready.
        body.Children.Add(Ux.Button(t.PayConfirm, Ux.Id("pos-layaway-pay"),
            () =>
            {
                payMinor = PosLayaways.ParseMinor(payAmount.Text);
                action = "pay";
                dlg?.RequestClose(false);
            }, enabled: st.FiscalReady));
        // Кнопки закрывают модалку; сама операция выполняется после закрытия.
        var payHint = Ux.Caption(t.PayMoreHint);
        payHint.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(payHint);

        // Prefilled with the current due date. It is not validated here; the trimmed text is
        // passed to the controller.
        var newUntil = Ux.Input(Ux.Id("pos-layaway-new-until"), t.ChangeUntil,
            lay.Until, false, false, 10);
        body.Children.Add(Ux.Section(t.ChangeUntil));
        body.Children.Add(newUntil);
        body.Children.Add(Ux.Button(t.SaveUntil,
            Ux.Id("pos-layaway-save-until"), () => { action = "until"; dlg?.RequestClose(false); },
            enabled: true));
        var reasonInput = Ux.Input(Ux.Id("pos-layaway-reason"), t.CancelReason,
            "", false, false, 200);
        body.Children.Add(Ux.Section(t.CancelReason));
        body.Children.Add(reasonInput);
        body.Children.Add(Ux.Button(t.Cancel, Ux.Id("pos-layaway-cancel"),
            () => { action = "cancel"; dlg?.RequestClose(false); }, ButtonKind.Danger, enabled: true));
        body.Children.Add(error);

        dlg = new GarvoraDialog
        {
            Title = t.TitleManage,
            Content = new ScrollViewer
            {
                Content = body,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 620,
            },
            PrimaryText = t.Checkout,
            SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-layaway-checkout"),
            SecondaryTestId = Ux.Id("pos-layaway-close"),
        };
        var result = await GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-layaway-modal"));
        // The primary Checkout button hands the ticket to the normal payment flow and does not
        // reopen the modal.
        if (result)
        {
            Pay();
            return null;
        }
        // Each recorded action runs only after the modal has closed; "pay" and "until" fall
        // through to return "again" so the caller reopens the modal with fresh data.
        switch (action)
        {
            case "list":
                return "list";
            case "pay":
            {
                // Without an open shift the payment is skipped, and "again" reopens the modal so
                // the cashier can retry.
                var shift = await Lay.ShiftIdAsync(st.LocationId);
                if (shift == null)
                {
                    Session.ShowFlash(t.ErrShift);
                    return "again";
                }
                // false marks this as an additional payment on an existing layaway; payMinor is
                // the value captured on click.
                var done = await LayawayDepositAsync(st, lay, false, payMinor,
                    payMethod, shift);
                if (done is { Ok: true })
                {
                    Session.ShowFlash(PosLayawayTexts.Fill(t.PaidToast, "amount",
                        LayMoney(payMinor / 100.0)));
                }
                break;
            }
            case "until":
            {
                var u = newUntil.Text.Trim();
                // The new date and Session.Life are passed to the controller; only its Ok flag
                // decides between the success toast and ErrSave.
                var ok = (await Ctl.LayawayChangeUntilAsync(st, u, Session.Life)).Ok;
                Session.ShowFlash(ok
                    ? PosLayawayTexts.Fill(t.UntilToast, "date", LayDay(u))
                    : t.ErrSave);
                break;
            }
            // Cancelling returns null instead of "again", since the cancel flow starts a new
            // ticket itself when it succeeds.
            case "cancel":
                await LayawayCancelAsync(st, reasonInput.Text.Trim());
                return null;
            default:
                return null;
        }
        return "again";
    }

    /// <summary>Отмена предзаказа после подтверждения. Если деньги уже
    /// внесены — сначала согласование возврата и открытая смена.</summary>
    private async Task LayawayCancelAsync(LayawayState st, string why)
    {
        var t = Lay.T;
        var lay = st.Active;
        var money = st.Money;
        // The confirmation states the amount already paid, converted from minor units.
        var info = Ux.Caption(PosLayawayTexts.Fill(t.CancelConfirm, "amount",
            LayMoney(money.PaidMinor / 100.0)));
        info.TextWrapping = TextWrapping.Wrap;
        // A destructive confirmation; choosing Back ends the cancellation with no change.
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = t.TitleManage,
            Content = Ux.Group("pos-layaway-cancel-confirm-text", info, info.Text),
            PrimaryText = t.CancelOk,
            SecondaryText = t.Close,
            IsDestructive = true,
            PrimaryTestId = Ux.Id("pos-layaway-cancel-ok"),
            SecondaryTestId = Ux.Id("pos-layaway-cancel-back"),
        }.TestId("pos-layaway-cancel-confirm")))
        {
            return;
        }
        // A label for the refund approval, such as "#17 · " followed by the customer name, or the
        // name alone when the order number is not positive.
        var orderNo = (st.Order.OrderNumber > 0 ? $"#{st.Order.OrderNumber} · " : "")
            + lay.CustomerName;
        ReceiptAudit? audit = null;
        ReceiptApproval? approval = null;
        string? shiftId = null;
        // Refund approval and an open shift are required only when money was paid; with zero paid,
        // the cancellation goes ahead with null audit, approval and shift.
        if (money.PaidMinor > 0)
        {
            var approved = await Lay.ApproveRefundAsync(orderNo, st.LocationId, st.Order.OrderId);
            // If approval is not given, the method returns silently and nothing is cancelled.
            if (approved is not { } a)
            {
                return;
            }
            audit = a.Audit;
            approval = a.Approval;
            shiftId = await Lay.ShiftIdAsync(st.LocationId);
            if (shiftId == null)
            {
                Session.ShowFlash(t.ErrShift);
                return;
            }
        }
        // A null result ends the method without any message.
        var r = await Lay.CancelAsync(st, shiftId, why, audit, approval);
        if (r == null)
        {
            return;
        }
        // On failure the save error is shown, plus the server error when one is present.
        if (!r.Cancelled)
        {
            Session.ShowFlash(t.ErrSave + (string.IsNullOrWhiteSpace(r.Error) ? "" : " · " + r.Error));
            return;
        }
        // The refunded amount always opens the message. Card refunds, fiscal problems, missing
        // registry entries and stock movement failures add parts, all joined with " · ".
        var msgs = new List<string>
        {
            PosLayawayTexts.Fill(t.CancelledToast, "amount", LayMoney(r.RefundedMinor / 100.0)),
        };
        if (r.CardMinor > 0)
        {
            msgs.Add(PosLayawayTexts.Fill(t.CardRefundHint, "amount",
                LayMoney(r.CardMinor / 100.0)));
        }
        if (r.FiscalUnsupported)
        {
            msgs.Add(t.FiscalUnsupported);
        }
        if (r.FiscalFailed > 0)
        {
            msgs.Add(t.FiscalFailed);
        }
        if (r.RegistryMissing > 0)
        {
            msgs.Add(t.RegistryMissing);
        }
        if (r.MovementFailed > 0)
        {
            msgs.Add(t.MovementFailed);
        }
        Session.ShowFlash(string.Join(" · ", msgs));
        // A new ticket is started only after a successful cancellation.
        _taking.NewTicket();
    }

    /// <summary>Если целевой заказ — предзаказ, показывает подсказку и
    /// открывает его вместо действия. Возвращает true, если действие
    /// нужно остановить.</summary>
    private bool LayawayCancelGuard()
    {
        // Without a target order there is nothing to guard, so the action proceeds.
        if (_ui.TargetOrder is not { } target)
        {
            return false;
        }
        // свежие данные заказа из открытых счетов
        var active = Ctl.OpenBills(target.LocationId)
            .FirstOrDefault(o => o.OrderId == target.OrderId) ?? target;
        // An order counts as a layaway only when LayawayUntil is non-empty on the freshest copy of
        // the order.
        if (string.IsNullOrEmpty(active.LayawayUntil))
        {
            return false;
        }
        Session.ShowFlash(Lay.T.CancelGuard);
        // The layaway is opened without awaiting, so the guard returns true at once and the caller
        // stops its action.
        _ = OpenLayawayAsync(active);
        return true;
    }

    /// <summary>Список открытых предзаказов: покупатель, номер, срок,
    /// просроченные выделены. Возвращает выбранный заказ после закрытия
    /// модалки или признак перехода к новому предзаказу (Skip).</summary>
    private async Task<(OrderSummary Order, bool Skip)?> LayawayListAsync()
    {
        var t = Lay.T;
        var rows = LayawayRows();
        var today = Lay.Today;
        (OrderSummary Order, bool Skip)? pick = null;
        GarvoraDialog? dlg = null;
        // The new-layaway tab is active only when the ticket has lines or targets an order.
        var canNew = _ui.Lines.Count > 0 || _ui.TargetOrder != null;
        var body = Ux.Column(8);
        // Choosing the new tab returns Skip = true with a null Order, so callers must check Skip
        // before they use Order.
        body.Children.Add(LayawayTabs("list", rows.Count, canNew,
            () => { pick = (null!, true); dlg?.RequestClose(false); }, () => { }));
        if (rows.Count == 0)
        {
            var empty = Ux.Caption(t.ListEmpty);
            empty.TextWrapping = TextWrapping.Wrap;
            body.Children.Add(Ux.Group("pos-layaway-list-empty", empty, t.ListEmpty));
        }
        else
        {
            var list = Ux.Column(4);
            foreach (var row in rows)
            {
                var o = row.Order;
                var (dueLabel, overdue) = PosLayaways.DueText(t, row.Until, today);
                // Falls back from the customer name to "#number", then to the first six characters
                // of OrderId, or fewer when the id is shorter.
                var customer = !string.IsNullOrWhiteSpace(o.CustomerName)
                    ? o.CustomerName
                    : (o.OrderNumber > 0 ? $"#{o.OrderNumber}" : o.OrderId[..Math.Min(6, o.OrderId.Length)]);
                var meta = Ux.Caption($"{(o.OrderNumber > 0 ? $"#{o.OrderNumber} · " : "")}{LayDay(row.Until)} · {dueLabel}");
                if (overdue)
                {
                    // Overdue rows get the danger text tone on their meta line.
                    Toned(meta, "Pos.DangerText");
                }
                // Each row's button records its own order and closes the modal; the loop variable
                // o is captured per iteration.
                var open = Ux.Button(t.ListOpen, Ux.Id("pos-layaway-open-" + o.OrderId),
                    () => { pick = (o, false); dlg?.RequestClose(false); }, enabled: true);
                var trailing = Ux.Row(Ux.Text(LayMoney(o.TotalAmount), "Garvora.Text.Body", null, false, false), open);
                open.Margin = new Thickness(8, 0, 0, 0);
                list.Children.Add(Ux.Group("pos-layaway-row-" + o.OrderId,
                    Ux.Split(Ux.Column(2, Ux.Text(customer, "Garvora.Text.Body", bold: true),
                        meta), trailing), customer));
            }
            body.Children.Add(Ux.Group("pos-layaway-list", list, t.TitleList));
        }
        dlg = new GarvoraDialog
        {
            Title = t.TitleList,
            Content = new ScrollViewer
            {
                Content = body,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 620,
            },
            PrimaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-layaway-close"),
        };
        // The dialog result is ignored; pick stays null when the modal is closed without choosing
        // anything.
        await GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-layaway-modal"));
        return pick;
    }
}
