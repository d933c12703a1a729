using DravaTra.App.Strings;
using DravaTra.Money.GiftCardLoad;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;

namespace DravaTra.App.Session;

public sealed partial class PosGiftCardLoadModel
{
    /// <summary>Итог сверки кода в окне пополнения: вид, каким код откроется, или текст отказа / сбоя.</summary>
    public sealed record CheckResult(GiftCardLoadMode? Value, string? Error);

    /// <summary>Проводка, начатая окном: вид, код, сумма, способ и валюта заведения.</summary>
    private sealed record Confirming(string Kind, string Code, double Amount, string Method, string Currency);

    private Confirming? _confirming;

    /// <summary>Сумма последнего подтверждения в основных единицах.</summary>
    public StateCell<double> Amount { get; } = new(0);

    /// <summary>Отказ последней сверки или подтверждения (нет связи, смена закрыта, код сменил вид); null — отказа нет.</summary>
    public string? Error { get; private set; }

    /// <summary>Что сейчас проводится («Пополнить 500 на •••• 1234, наличными»); null, пока ничего не идёт.</summary>
    public string? Progress => Busy.Value && _confirming is { } c
        ? Fill(c.Kind == "load" ? T.SummaryLoad : T.SummaryActivate,
            ("amount", BillMoney.Format(c.Amount, c.Currency)), ("card", PosGiftCardLoad.Mask(c.Code)),
            ("method", c.Method == "card" ? T.MethodCard : T.MethodCash))
        : null;

    /// <summary>Строка итога прошедшей проводки: карта и её новый баланс; null, пока итога нет.</summary>
    public string? OutcomeText => Result.Value is { Done: true } r
        ? Fill(r.Kind == "load" ? T.DoneLoad : T.DoneActivate,
            ("last4", r.Last4), ("balance", BillMoney.ToDisplay(r.BalanceMinor, _confirming?.Currency)))
        : null;

    /// <summary>Предупреждение к итогу: операция уже была проведена, второй раз денег не взяли.</summary>
    public string? Banner => Result.Value is { Done: true, Duplicate: true } ? T.DoneDuplicate : null;

    /// <summary>Баланс карты после проводки этого окна; null — по этой карте проводки не было.</summary>
    public long? CardBalance(string code) =>
        _confirming?.Code == code && Result.Value is { Done: true } r ? r.BalanceMinor : null;

    /// <summary>Сверка кода в заведении до денежного шага; сбой сети или сервера приходит текстом в <see cref="CheckResult.Error"/>.</summary>
    public async Task<CheckResult> CheckAsync(string locationId, string code, CancellationToken ct)
    {
        var texts = T;
        Error = null;
        if (!session.CloudReachable()) return new(null, texts.ErrOffline);
        try
        {
            var mode = await session.Controller.GiftCardLoadLookupAsync(locationId, code, ct);
            return new(mode, mode is GiftCardLoadMode.Blocked b ? PosGiftCardLoad.BlockedText(texts, b.Reason) : null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            session.Log.Warn("giftcard-load", "сверка кода", e);
            return new(null, PosGiftCardLoad.ErrorText(texts, (e as GiftCardLoadException)?.Code, Offline(e)));
        }
    }

    /// <summary>Подтверждение из окна: свежая смена и сверка вида кода, затем проводка наличными сразу или картой
    /// через <see cref="PosCardModel"/>. Ход виден в <see cref="Busy"/>, итог — в <see cref="Result"/> и <see cref="Error"/>.
    /// <paramref name="businessType"/> в запрос не входит: вызов проводки контроллера его не принимает.</summary>
    public async Task ConfirmAsync(string locationId, string code, long amountMinor, string method, string businessType,
        CancellationToken ct)
    {
        if (Busy.Value || card.Flow.Busy) return;
        var texts = T;
        var currency = session.CurrencyOf(locationId);
        // Суммы окна — в сотых (GiftCardLoadRule).
        var amount = amountMinor / 100.0;
        Amount.Value = amount;
        Error = null;
        Busy.Value = true;
        var chargeOpen = false;
        try
        {
            if (!session.CloudReachable()) { Error = texts.ErrOffline; return; }
            var active = await session.Controller.CurrentShiftAsync(locationId, ct);
            if (active is not { IsOpen: true }) { Error = PosAppStrings.StoredValueShiftRequired; return; }
            shift.Apply(active);
            var mode = await session.Controller.GiftCardLoadLookupAsync(locationId, code, ct);
            if (mode.Kind is not { } kind)
            {
                Error = PosGiftCardLoad.BlockedText(texts, (mode as GiftCardLoadMode.Blocked)?.Reason);
                return;
            }
            _confirming = new Confirming(kind, code, amount, method, currency);
            var opKey = _key.KeyFor("gcload", PosGiftCardLoad.Fingerprint(kind, code, amountMinor, method));
            if (method == "card" && card.StandaloneRequest(locationId, amount, currency) is { } request)
            {
                // Как в SubmitAsync: Busy гасят ApprovedAsync / Cancelled.
                _card = new Pending(locationId, active.Id, kind, code, amount, opKey);
                if (card.Charge(request, this)) chargeOpen = true; else _card = null;
                return;
            }
            await RunAsync(locationId, active.Id, kind, code, amount, method, opKey, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            session.Log.Warn("giftcard-load", "проводка", e);
            Error = PosGiftCardLoad.ErrorText(texts, (e as GiftCardLoadException)?.Code, Offline(e));
        }
        finally { if (!chargeOpen) Busy.Value = false; }
    }
}
