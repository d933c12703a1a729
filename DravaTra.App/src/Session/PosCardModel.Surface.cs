using DravaTra.Card;

namespace DravaTra.App.Session;

public sealed partial class PosCardModel
{
    /// <summary>
    /// Спрашивает, повторить ли вызов после сбоя сети (заголовок, текст, «тот же способ», «другой способ»); ставит экран,
    /// который умеет спросить. Null — спросить некому.
    /// </summary>
    public Func<string, string, string, string, Task<bool>>? AskNetworkRetry { get; set; }

    /// <summary>Где гость видит итог карточной операции: экран покупателя этой кассы.</summary>
    public CardSurface Surface => new(_session);

    /// <summary>Итог операции с картой для гостя — на экране покупателя.</summary>
    public sealed class CardSurface(PosSession session)
    {
        /// <summary>Активированная или пополненная карта: заголовок, баланс и пометка; без экрана покупателя — ничего.</summary>
        public Task ShowActivatedAsync(ActivatedCardView view)
        {
            var lines = new List<string> { view.Title, $"•••• {view.Last4}", $"{view.BalanceLabel}: {view.Balance}" };
            if (!string.IsNullOrWhiteSpace(view.Note)) lines.Add(view.Note);
            session.CustomerScreen?.Show(lines);
            return Task.CompletedTask;
        }
    }
}
