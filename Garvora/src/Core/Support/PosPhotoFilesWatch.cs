namespace Garvora.Core.Support;

/// <summary>Итог замера файлов фото: сколько файлов и байт и за сколько они оказались на диске.</summary>
public sealed record PosPhotoFilesResult(int Files, long Bytes, long Generation, long DurationMs, int Steps)
{
    public string Format() => $"files={Files} bytes={Bytes} gen={Generation} durMs={DurationMs} steps={Steps}";
}

/// <summary>Замер: когда все файлы фото меню окажутся в локальном кэше.</summary>
public sealed class PosPhotoFilesWatch(IReadOnlyList<string> urls, long generation, Func<string, string?> cached,
    Func<string, long> fileSize, long startMs, long nowMs)
{
    private int _steps;
    private readonly long _created = nowMs;

    /// <summary>Проверка в момент <paramref name="now"/>; итог, когда каждый адрес уже лежит файлом, иначе null.</summary>
    public PosPhotoFilesResult? Step(long now)
    {
        _steps++;
        long bytes = 0;
        foreach (var url in urls.Distinct(StringComparer.Ordinal))
        {
            if (cached(url) is not { } path) return null;
            try { bytes += fileSize(path); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
        }
        return new PosPhotoFilesResult(urls.Distinct(StringComparer.Ordinal).Count(), bytes, generation,
            Math.Max(0, now - Math.Min(startMs, _created)), _steps);
    }
}
