using System.Text.Json.Nodes;
using ReceiptApproval = DravaTra.Money.ReceiptApproval;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Money.Layaway;
using Garvora.Core.Support;

namespace DravaTra.App.Session;

/// <summary>
/// Сессия отложенного платежа: toolbar-sheet взноса — статус, cash/card/point,
/// отмена с approval. Честно: деньги считаются по `deposit-due`
/// (сервер = истина), провал — «не сохранён», движение по взносу честно «не проведено».
/// Своя стойка, смена по полномочию, аудит — продажа уже проведена,
/// отмена не критична.
/// </summary>
public sealed class PosLayawayModel : ICardChargeOwner
{
    PosSession _session; PosShiftModel _shift; PosCardModel _card; PosOperatorModel _operator;

    public PosLayawayModel(PosSession session, PosShiftModel shift, PosCardModel card,
        PosOperatorModel op) { _session = session; _shift = shift; _card = card; _operator = op; }

    public PosLayawayTexts T => PosLayawayTexts.ForLocale(_session.Locale);
    /// <summary>Выполняется взнос/отмена — идемпотентно: один в run, второй на
    /// кассе с тем же key не проводится (в `Controller.Layaway/deposit`).</summary>
    public bool Busy { get; private set; }
    public string LineName => PosAdvanceTexts.ForLocale(_session.Locale).LineName;
    public string Today => PosLayaways.LocalDay(DateTimeOffset.Now, null);

    /// <summary>
    /// Id смены для взноса в СУЩЕСТВУЮЩЕЙ точке: та же смена, что и
    /// у резерва, наличный взнос попадает в кассу смены. Смены ещё нет —
    /// `null` (взнос отперт). Online-first.
    /// </summary>
    public async Task<string?> ShiftIdAsync(string locationId)
    {
        try
        {
            CashShiftRecord? shift = await _session.Controller.CurrentShiftAsync(locationId, _session.Life);
            // A closed shift is treated like no shift.
            if (shift == null || !shift.IsOpen) return null;
            _shift.Apply(shift);
            return shift.Id;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("layaway", "смена для взноса", e); return null;
        }
    }

    /// <summary>Взнос: cash/point — сразу; карта — через модель карты с владельцем;
    /// online-first.</summary>
    public async Task<bool> DepositAsync(LayawayState s, PosLayaway layaway, bool created,
        long amountMinor, string method, string? shiftId)
    {
        // Refused while this model or the card flow is busy, so two payments never overlap.
        if (Busy || _card.Flow.Busy) return false;
        if (method == "card"
            && _card.StandaloneRequest(s.LocationId, PosLayaways.Major(amountMinor), s.Currency) is { } req)
        {
            _cardCtx = new Ctx(s, layaway, created, amountMinor, shiftId);
            // Busy is set before the charge starts, so a second deposit is refused while the card
            // flow runs. It is cleared by Cancelled, or by RunAsync after ApprovedAsync.
            Busy = true;                  // ворота сразу; busyChanged — отказы ровно по Done
            if (_card.Charge(req, this)) return true;
            _cardCtx = null; Busy = false; return false;
        }
        // Cash and other methods go here directly. So does card when no standalone request could
        // be built; it then posts without terminal data.
        await RunAsync(new Ctx(s, layaway, created, amountMinor, shiftId), method, null);
        // Returns true even when posting failed; the outcome arrives through Done.
        return true;
    }

    async Task<bool> RunAsync(Ctx c, string method, JsonObject? terminal)
    {
        Busy = true;                      // продления/взноса нет — гонять нельзя
        // Texts are read once, so one run uses a single locale.
        PosLayawayTexts t = T;
        try
        {
            // op_id на взнос — провал сети ретраится с ТЕМ ЖЕ key (сервер
            // вернёт прежний результат, без двойного начисления); смена
            // суммы/метода — новый key.
            string forKey = $"{c.State.Order.OrderId}|{c.AmountMinor}|{method}";
            // The operation key stays the same while order, amount and method are unchanged, so a
            // retried deposit reuses it and the server does not charge twice. For order 42, 1500
            // minor units in cash, the key is "42|1500|cash"; changing the amount to 2000 or the
            // method to card makes a new key.
            if (RetryOpId == null || RetryFor != forKey)
            {
                RetryOpId = PosLayaways.NewOpId(c.State.Order.OrderId,
                    DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                RetryFor = forKey;
            }
            LayawayDepositResult r = await _session.Controller.LayawayDepositAsync(c.State, c.Layaway,
                c.Created, c.AmountMinor, method, c.ShiftId, RetryOpId, LineName, t.MovementLabel,
                _operator.BuildAudit(), terminal, _session.Life);
            // A refusal and a missing server signal both count as not saved.
            if (r.Refused || !r.Signalled)
            {
                _session.ShowFlash(t.ErrSave + (string.IsNullOrWhiteSpace(r.Error) ? "" : " · " + r.Error));
                Done?.Invoke(new LayawayDepositDone(false, c.Created, r, c.AmountMinor));
                // The key is kept on refusal, so the next attempt with the same order, amount and
                // method counts as the same operation.
                return false;                                  // RetryOpId остаётся — та же попытка
            }
            // Cleared only once the server has signalled, so the next deposit on this order gets a
            // fresh key.
            RetryOpId = null; RetryFor = null;                 // сигналилось — взнос проведён
            // A failed cash movement does not undo the recorded deposit; only a notice is shown.
            if (r.MovementFailed) _session.ShowFlash(t.MovementFailed);
            Done?.Invoke(new LayawayDepositDone(true, c.Created, r, c.AmountMinor));
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("layaway", "взнос отложенного", e);
            _session.ShowFlash(t.ErrSave);
            Done?.Invoke(new LayawayDepositDone(false, c.Created, null, c.AmountMinor));
            return false;
        }
        finally { Busy = false; }
    }

    /// <summary>Approval отмены/списания: отмена резерва — чувствительная
    /// операция; сотрудник с правом `canVoid` — паспорт, гость подтверждает PIN/пультом.
    /// `null` — отменено.</summary>
    public async Task<(ReceiptAudit Audit, ReceiptApproval? Approval)?> ApproveRefundAsync(string detail,
        string? locationId, string? orderId)
    {
        // Approval is asked only when permissions exist and lack CanVoid. A null permission set
        // does not match and takes the path below.
        if (_session.Operator.Value.Permissions is { CanVoid: false })
        {
            Money.ReceiptApproval? guest = await _operator.RequestApprovalAsync(ApprovalKind.Refund, detail,
                new RemoteApprovalScope(null, null, null), (locationId, orderId));
            return guest is null ? null : (_operator.BuildAudit(guest), TakingApprovals.ToTaking(guest));
        }
        return (_operator.BuildAudit(), null);
    }

    public async Task<LayawayCancelResult?> CancelAsync(LayawayState s, string? shiftId,
        string reason, ReceiptAudit audit, ReceiptApproval? approval)
    {
        Busy = true;
        try
        {
            return await _session.Controller.LayawayCancelAsync(s, shiftId, reason, LineName,
                T.RefundReason, audit, approval, _session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("layaway", "отмена отложенного", e);
            _session.ShowFlash(T.ErrSave);
            return null;
        }
        finally { Busy = false; }
    }

    // одна операция карты (взнос), живёт от подбора до approved/cancelled
    Ctx? _cardCtx;
    /// <summary>op_id текущей попытки взноса: новый только на новую совокупность
    /// (order|amount|method) — ретраи одной и той же сигналятся без дублей.</summary>
    string? RetryOpId, RetryFor;

    sealed record Ctx(LayawayState State, PosLayaway Layaway, bool Created, long AmountMinor,
        string? ShiftId);

    public event Action<LayawayDepositDone>? Done;

    /// <summary>Одобренный взнос картой — проводится с данными терминала.</summary>
    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId,
        CardTerminalPayment payment, ReaderTip readerTip)
    {
        // The context is taken and cleared at once, so a repeated approval callback finds null and
        // posts nothing.
        Ctx? c = _cardCtx; _cardCtx = null;
        return c == null ? Task.FromResult(false) : RunAsync(c, "card", payment.ToJson());
    }

    public void Cancelled()
    {
        // Done is raised only when a card deposit was actually pending.
        Ctx? c = _cardCtx; _cardCtx = null; Busy = false;
        if (c != null) Done?.Invoke(new LayawayDepositDone(false, c.Created, null, c.AmountMinor));
    }
}

/// <summary>Итог взноса для сессии: <c>Ok</c> — `deposit-recorded` (сервер),
/// `Created` — заказ только что создан этим взносом.</summary>
public sealed record LayawayDepositDone(bool Ok, bool Created,
    LayawayDepositResult? Result, long AmountMinor);

/// <summary>Итог toolbar-продажи абонемента: Code — код на чек, Last4 — последние
/// цифры карты, AmountMinor — цена тарифа, ExpiresAt — до какого числа включительно.</summary>
public sealed record MembershipSaleDone(string Code, string Last4, string PlanName,
    long AmountMinor, string CustomerName, string? ExpiresAt = null);
