namespace DravaTra.Money.Membership;

/// <summary>Texts of the retry asked when a stored-value item was charged but not issued. English by default; Russian built in.</summary>
public sealed record StoredValueRetryTexts
{
    public string Title { get; init; } = "Not issued";
    public string MembershipMessage { get; init; } = "The card was charged, but the membership was not issued. Try issuing it again — the guest is not charged twice.";
    public string Retry { get; init; } = "Issue again";
    public string Close { get; init; } = "Stop";

    public static StoredValueRetryTexts En { get; } = new();

    public static StoredValueRetryTexts Ru { get; } = new()
    {
        Title = "Не выпущено", Retry = "Выпустить ещё раз", Close = "Остановить",
        MembershipMessage = "Оплата по карте прошла, но абонемент не выпущен. Попробуйте выпустить ещё раз — повторно деньги не спишутся.",
    };

    public static StoredValueRetryTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
