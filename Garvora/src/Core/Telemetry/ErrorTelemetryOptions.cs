using Garvora.Auth;

namespace Garvora.Core.Telemetry;

/// <summary>
/// Настройки отчётов об ошибках: продукт, версия, бренд (даёт адрес API), устройство, среда и папка
/// очереди неотправленных отчётов.
/// </summary>
public sealed record ErrorTelemetryOptions(string Product, string Release, Func<BrandInfo?> Brand, string? DeviceId,
    string Environment)
{
    /// <summary>Папка очереди: каждый отчёт — файл, пока сервер его не принял. null — без очереди.</summary>
    public string? PendingDirectory { get; init; }

    /// <summary>Сколько отчётов держать в очереди; лишние самые старые удаляются.</summary>
    public int MaxPending { get; init; } = 50;
}
