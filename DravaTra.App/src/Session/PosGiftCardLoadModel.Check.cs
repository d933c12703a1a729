using DravaTra.Money.GiftCardLoad;
using Garvora.Core.Support;
using DravaTra.Service.FeatureCommands;

namespace DravaTra.App.Session;

public sealed partial class PosGiftCardLoadModel
{
    /// <summary>
    /// Баланс карты в выбранном заведении: баланс живой карты (у неактивной — ноль), отказ с причиной заблокированного
    /// кода или сбой с кодом (офлайн, ошибка сервера). Null — заведение не выбрано, проверять негде.
    /// </summary>
    public async Task<Outcome?> CheckAsync(string cardNumber)
    {
        if (session.CurrentLocation?.Id is not { } locationId) return null;
        if (!session.CloudReachable()) return new Outcome.Failed("offline");
        try
        {
            return await LookupAsync(locationId, cardNumber) switch
            {
                GiftCardLoadMode.Load l => new Outcome.Ok(new PosFeatureCommands.BalanceOutcome.Ok(l.Last4, l.BalanceMinor)),
                GiftCardLoadMode.Activate => new Outcome.Ok(new PosFeatureCommands.BalanceOutcome.Ok(
                    cardNumber.Length <= 4 ? cardNumber : cardNumber[^4..], 0)),
                GiftCardLoadMode.Blocked b => new Outcome.Refused(b.Reason),
                _ => new Outcome.Refused(null),
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            session.Log.Warn("giftcard-load", "проверка баланса", e);
            return new Outcome.Failed(Offline(e) ? "offline" : (e as GiftCardLoadException)?.Code);
        }
    }
}
