namespace Garvora.Core.Support;

/// <summary>Правила чаевых после оплаты: сумма по проценту и ключ операции картой.</summary>
public static class TipAfterPayment
{
    /// <summary>
    /// Чаевые как процент от подытога, до копеек (половина — от нуля). Неположительный подытог
    /// или процент — ноль.
    /// </summary>
    public static double TipFromPercent(double subtotal, int percent) =>
        subtotal <= 0 || percent <= 0
            ? 0
            : (double)Math.Round((decimal)subtotal * percent / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Ключ записи чаевых, оплаченных картой: выводится из id операции терминала, поэтому повтор
    /// записи после того же одобрения не проводит чаевые второй раз.
    /// </summary>
    public static string CardId(string terminalOpId) =>
        string.IsNullOrWhiteSpace(terminalOpId)
            ? throw new ArgumentException("пустой id операции терминала", nameof(terminalOpId))
            : "tip_card_" + terminalOpId.Trim();
}
