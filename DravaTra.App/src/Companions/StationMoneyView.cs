namespace DravaTra.App.Companions;

/// Всё, что POS знает про денежные авторизации станции
/// («Денежное действие = ожидающий интент»): чистая модель
/// состояния панели.
public sealed record StationMoneyView
{
    public bool ListSupported { get; init; }
    /// Видимые интенты.
    public IReadOnlyList<StationIntentView> Intents { get; init; } = Array.Empty<StationIntentView>();
    public long AuthorityEpoch { get; init; } = 1;
    /// Команда интента в полёте.
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public string? Notice { get; init; }
    public bool SignedIn { get; init; }
    /// Актор сессии.
    public string? ActorId { get; init; }
    public bool CanApprove { get; init; }
    /// Сессии нет, но регистратор сопряжён.
    public bool Paired { get; init; }
    /// Ждут решения кассира.
    public IReadOnlyList<StationIntentView> Awaiting => Intents.Where(i => i.AwaitsCashier).ToList();
    /// Неопределённые исходы (требуют сверки).
    public IReadOnlyList<StationIntentView> Unknown => Intents.Where(i => i.OutcomeUnknown).ToList();
    /// Идут сейчас.
    public IReadOnlyList<StationIntentView> Active => Intents.Where(i => i.InProgress).ToList();
    /// Из тех же загруженных intents — «Последние» резолвится здесь,
    /// без повторной загрузки.
    public IReadOnlyList<StationIntentView> Recent => Intents.Where(i => i.Final).ToList();
}
