namespace DravaTra.Money.GiftReceipt;

/// <summary>The location's last gift receipt choices: the kind and the exchange days (null for none).</summary>
public sealed record GiftReceiptPrefs(GiftReceiptKind Kind, int? ExchangeDays)
{
    /// <summary>Takes the days as typed into the days box; a text that is no valid day count clears them.</summary>
    public void OnEdit(string? daysText) => ExchangeDays = PosGiftReceipt.DaysOf(daysText);

    public int? ExchangeDays { get; set; } = ExchangeDays;
}
