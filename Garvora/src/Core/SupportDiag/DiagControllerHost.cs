namespace Garvora.Core.SupportDiag;

/// <summary>Что контроллер диагностики берёт у кассы.</summary>
public sealed class DiagControllerHost
{
    public required DiagHttpApi Api { get; init; }
    /// <summary>Адрес API (для строки «куда ушло»).</summary>
    public required Func<CancellationToken, Task<string>> ApiBase { get; init; }
    /// <summary>Касса занята оплатой: выгрузка моста ждёт.</summary>
    public Func<bool> Busy { get; init; } = static () => false;
    /// <summary>Есть вход и облако достижимо.</summary>
    public required Func<bool> SignedIn { get; init; }
    /// <summary>Пакет кассы по номеру запроса.</summary>
    public required Func<string, string> BuildPart { get; init; }
    public required Func<IDiagBridgeUploader> Bridge { get; init; }
    public required Func<string> DeviceName { get; init; }
}
