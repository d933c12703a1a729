using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Auth.Net;
using Garvora.Device;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Money;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Money.StoreCredit;
using Garvora.Orders.Bill;
using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>Итог проводки пополнения / активации для показа на форме.</summary>
public sealed record GiftCardLoadResultView(string Kind, string Last4, long BalanceMinor, bool Duplicate)
{
    /// <summary>Итог без проводки: только строка ошибки (неверная сумма, чужой скан).</summary>
    public GiftCardLoadResultView(bool done, bool duplicate, string? error) : this("", "", 0, duplicate) => (Done, Error) = (done, error);

    /// <summary>Проводка прошла.</summary>
    public bool Done { get; init; } = true;

    /// <summary>Строка ошибки итога без проводки.</summary>
    public string? Error { get; init; }
}

/// <summary>Пополнить / активировать подарочную — два пути: наличными и картой. Карточный путь идёт через
/// <see cref="PosCardModel"/>: сначала оплата, потом проводка.</summary>
public sealed partial class PosGiftCardLoadModel : ICardChargeOwner
{
    private readonly PosSession session;
    private readonly PosShiftModel shift;
    private readonly PosCardModel card;
    private readonly PosOperatorModel op;
    private readonly SaleOperationKey _key = new();
    private Pending? _card;

    public PosGiftCardLoadModel(PosSession session, PosShiftModel shift, PosCardModel card, PosOperatorModel op)
    {
        this.session = session;
        this.shift = shift;
        this.card = card;
        this.op = op;
    }

    private PosGiftCardLoadTexts T => PosGiftCardLoadTexts.ForLocale(session.Locale);

    /// <summary>Идёт отправка росчерка.</summary>
    public StateCell<bool> Busy { get; } = new(false);

    /// <summary>Итог последней проводки. Сбрасывается в <see cref="Reset"/>.</summary>
    public StateCell<GiftCardLoadResultView?> Result { get; } = new(null);

    private static string Fill(string s, params (string Name, string Value)[] values)
        => PosStoreCredit.Fill(s, values);

    private bool Offline(Exception e)
        => AuthHttp.IsNetwork(e) || !session.CloudReachable();

    /// <summary>Сброс итога, чтобы результат прошлой операции не стоял на первом экране
    /// и чтобы ключ последнего вызова не связывал следующий пополняемый с этим. Идущую отправку не
    /// рвёт: считыватель и сеть могут ещё ответить.</summary>
    public void Reset()
    {
        // Does nothing while a submission or this model's card read is still under way, because
        // the reader or the network may still answer. The key and the result then stay in place
        // for that answer.
        if (Busy.Value || (card.Flow.Busy && _card is not null)) return;
        _key.Clear();
        Result.Value = null;
    }

    /// <summary>Каким видом откроется код: сверка до денежного шага.</summary>
    public System.Threading.Tasks.Task<GiftCardLoadMode> LookupAsync(string? locationId, string code)
        => session.Controller.GiftCardLoadLookupAsync(locationId, code, session.Life);

    /// <summary>Спрашивает, не повторить ли вызов после сбоя сети; без него спрашивает карточная модель.</summary>
    public Func<string, string, string, string, Task<bool>>? AskRetry { get; set; }

    /// <summary>Кнопка пополнить / активировать. Ключ операции — отпечаток вида, кода, суммы и способа.
    /// Наличным проводка идёт сразу; картой перед ней идёт считывание через <see cref="PosCardModel"/>.</summary>
    public async System.Threading.Tasks.Task SubmitAsync(string kind, string code, double amount, string method)
    {
        // Also refuses while the card flow is busy for any owner.
        if (Busy.Value || card.Flow.Busy) return;
        var texts = T;
        if (!session.CloudReachable()) { session.ShowFlash(texts.ErrOffline); return; }
        // Проводка идёт в выбранном заведении.
        var locationId = session.CurrentLocation?.Id;
        if (locationId is null) { session.ShowFlash(PosAppStrings.StoredValueShiftRequired); return; }
        // Written as a negation so that NaN is rejected along with zero and negative amounts.
        if (!(amount > 0)) { session.ShowFlash(texts.AmountRequired); return; }
        Busy.Value = true;
        // Пока идёт считывание карты, Busy гасят ApprovedAsync / Cancelled.
        var chargeOpen = false;
        try
        {
            // Нужна открытая смена; она берётся свежей.
            CashShiftRecord? active;
            try { active = await session.Controller.CurrentShiftAsync(locationId, session.Life); }
            catch (Exception e) when (e is not OperationCanceledException) { session.Log.Warn("giftcard-load", "смена", e); active = null; }
            if (active is not { IsOpen: true })
            {
                session.ShowFlash(PosAppStrings.StoredValueShiftRequired);
                return;
            }
            shift.Apply(active);
            // Вид кода сверяется до денежного шага.
            var mode = await LookupAsync(locationId, code);
            // The code must open as the requested kind before any money step. A blocked code shows
            // its reason; any other mismatch is reported as already taken.
            if (mode.Kind != kind)
            {
                session.ShowFlash(mode is GiftCardLoadMode.Blocked blocked
                    ? PosGiftCardLoad.BlockedText(texts, blocked.Reason)
                    : texts.ErrCodeTaken);
                return;
            }
            // Сумма входит в отпечаток в минорных единицах валюты заведения.
            var currency = session.CurrencyOf(locationId);
            // Same kind, code, minor amount and method give the same fingerprint. Amounts that
            // differ only below the minor unit give the same fingerprint.
            var opKey = _key.KeyFor("gcload", PosGiftCardLoad.Fingerprint(
                kind, code, BillMoney.ToMinor(amount, currency), method));
            if (method == "card")
            {
                var request = card.StandaloneRequest(locationId, amount, currency);
                // With no standalone request, the card method falls through to a direct posting
                // with no terminal data.
                if (request is not null)
                {
                    // Stored before Charge so the owner callbacks can find the operation and its
                    // key.
                    _card = new Pending(locationId, active.Id, kind, code, amount, opKey);
                    // If Charge refuses, the pending entry is dropped and finally clears Busy. If
                    // Charge accepts, Busy stays set until ApprovedAsync or Cancelled clears it.
                    if (card.Charge(request, this)) chargeOpen = true; else _card = null;
                    return;
                }
            }
            await RunAsync(locationId, active.Id, kind, code, amount, method, opKey, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            session.Log.Warn("giftcard-load", "проводка", e);
            session.ShowFlash(PosGiftCardLoad.ErrorText(texts,
                (e as GiftCardLoadException)?.Code, Offline(e)));
        }
        finally { if (!chargeOpen) Busy.Value = false; }
    }

    /// <summary>Запомненная проводка на время считывания карты.</summary>
    private sealed record Pending(string LocationId, string ShiftId, string Kind, string Code,
        double Amount, string OpKey);

    /// <summary>Проводка пополнения / активации; при сбое сети предлагает повтор тем же ключом операции.</summary>
    private async Task<bool> RunAsync(string loc, string shiftId, string kind, string code,
        double amount, string method, string opKey, JsonObject? terminal)
    {
        var texts = T;
        bool first;
        try
        {
            var r = await session.Controller.GiftCardLoadAsync(
                loc, shiftId, kind, code, amount, session.AppId, method, opKey, terminal, session.Life);
            // Duplicate means this key was already posted, so the duplicate message is shown
            // instead of the receipt title.
            first = !r.Duplicate;
            Result.Value = new GiftCardLoadResultView(kind, r.Last4, r.BalanceMinor, r.Duplicate);
            await card.Surface.ShowActivatedAsync(new ActivatedCardView(
                Fill(kind == "load" ? texts.ReceiptLoad : texts.ReceiptActivate, [("last4", r.Last4)]),
                r.Last4,
                texts.ReceiptBalance,
                BillMoney.ToDisplay(r.BalanceMinor, r.Currency),
                r.Currency,
                null));
            session.ShowFlash(first ? texts.ReceiptTitle : texts.ReceiptLoadDuplicate);
        }
        catch (GiftCardLoadException e) when (e.Code.StartsWith("network:", StringComparison.Ordinal))
        {
            var reachable = session.CloudReachable();
            var retry = AskRetry ?? card.AskNetworkRetry;
            // A retry is offered only when the cloud is reachable and some prompt exists.
            // Otherwise the error is shown, flagged as offline when unreachable.
            if (reachable && retry is not null)
            {
                var retried = await retry(texts.ErrNetworkRetryTitle, texts.ErrNetworkRetryText,
                    texts.ErrNetworkRetrySame, texts.ErrNetworkRetryAnother)
                    .ContinueWith(t => !t.IsCanceled && !t.IsFaulted && t.Result, TaskScheduler.Default);
                // The repeat reuses the same operation key and terminal data, so the server can
                // recognise it as the same operation.
                if (retried) return await RunAsync(loc, shiftId, kind, code, amount, method, opKey, terminal);
            }
            session.ShowFlash(PosGiftCardLoad.ErrorText(texts, e.Code, !reachable));
            return false;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            session.Log.Warn("giftcard-load", "проводка", e);
            session.ShowFlash(PosGiftCardLoad.ErrorText(texts, (e as GiftCardLoadException)?.Code, Offline(e)));
            return false;
        }
        return true;
    }

    /// <summary>ICardChargeOwner: оплата картой прошла — проводка запомненной операции тем же ключом,
    /// с данными терминала.</summary>
    public async Task<bool> ApprovedAsync(CardChargeRequest request, string opId,
        CardTerminalPayment payment, ReaderTip? readerTip)
    {
        var p = _card;
        // Cleared before posting, so a second approval finds nothing and returns false. Busy is
        // cleared whatever the outcome.
        _card = null;
        try { return p is not null && await RunAsync(p.LocationId, p.ShiftId, p.Kind, p.Code,
            p.Amount, "card", p.OpKey, payment.ToJson()); }
        finally { Busy.Value = false; }
    }

    /// <summary>ICardChargeOwner: считывание отменено, проводки не было; ключ операции остаётся.</summary>
    public void Cancelled()
    {
        // Only the pending entry is dropped. The key stays until Reset.
        _card = null;
        Busy.Value = false;
    }
}
