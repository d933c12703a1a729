using Garvora.Core.Update;

namespace Garvora.Platform.Update;

/// <summary>Предложение обновления: версия и размер загрузки.</summary>
public sealed record UpdateOffer(string Version, long SizeBytes);

/// <summary>Чем кончилась установка: стадия (Offer, Restart, Commanded, NeedsPin, GroupPolicy) и команда для кассира.</summary>
public sealed record UpdateApplied(UpdateStage Stage, string? Command = null);

/// <summary>
/// Источник обновлений одной формы установки. Ошибки — исключениями: сеть — HttpRequestException,
/// диск — IOException, неверная контрольная сумма — InvalidDataException.
/// </summary>
public interface IUpdateChannel
{
    /// <summary>false — этот вид установки сам не обновляется.</summary>
    bool CanUpdate { get; }

    /// <summary>Новая версия или null, если стоит последняя.</summary>
    Task<UpdateOffer?> CheckAsync(string currentVersion, CancellationToken ct);

    /// <summary>Скачивает и проверяет обновление; ход — доля от 0 до 1.</summary>
    Task DownloadAsync(UpdateOffer offer, IProgress<double> progress, CancellationToken ct);

    /// <summary>Ставит скачанное обновление.</summary>
    Task<UpdateApplied> ApplyAsync(UpdateOffer offer, CancellationToken ct);
}
