namespace DravaTra.Card;

/// <summary>How a card charge settled by hand goes into the risk journal.</summary>
public static class PosCardCharge
{
    /// <summary>The risk record's figures: the charge without the reader tip, the detail naming terminal and operation, and the tip.</summary>
    public static RiskFigures RiskFields(PosChargeJournalEntry e, string how)
    {
        var tip = Math.Max(0, e.TipMinor ?? 0);
        var amount = Math.Max(0, e.AmountMinor - tip) / 100.0;
        var detail = $"card {e.Currency} · {e.TerminalName} · op {e.OpId}"
            + (string.IsNullOrEmpty(e.TransactionId) ? "" : " · trx " + e.TransactionId) + " · " + how;
        return new RiskFigures(amount, detail, tip / 100.0);
    }

    public sealed record RiskFigures(double Amount, string Detail, double TipAmount);
}
