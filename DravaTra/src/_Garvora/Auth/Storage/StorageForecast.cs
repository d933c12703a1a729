using System.Text.Json;
using DravaTra.Offline;

namespace Garvora.Auth.Storage;

/// <summary>
/// Forecasts the disk from samples kept in a JSON file (at most one per <see cref="Interval"/>, the
/// last <see cref="Window"/>): the data's growth a day between the oldest and newest sample, the days
/// until the free space runs out at that rate, and the free space needed for <see cref="HorizonDays"/>
/// days of growth (never less than <see cref="MinReserve"/>).
/// </summary>
public sealed class StorageForecast(string path)
{
    public static readonly TimeSpan Interval = TimeSpan.FromHours(1);
    public static readonly TimeSpan Window = TimeSpan.FromDays(14);
    public const int HorizonDays = 7;
    public const long MinReserve = 256L << 20;
    private List<StorageSample>? _samples;

    /// <summary>True when no sample was taken within <see cref="Interval"/>.</summary>
    public bool Due(long nowMs) => Samples().LastOrDefault() is not { } last || nowMs - last.AtMs >= Interval.TotalMilliseconds;

    public void Record(StorageSample sample)
    {
        var kept = Samples().Where(s => s.AtMs > sample.AtMs - Window.TotalMilliseconds && s.AtMs < sample.AtMs).Append(sample).ToList();
        _samples = kept;
        try { File.WriteAllText(path, JsonSerializer.Serialize(kept)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <param name="free">Free space now; null when unknown.</param>
    /// <param name="usage">The data's size just measured; null: the last sample's.</param>
    public StorageOutlook Outlook(long nowMs, long? free, long? usage)
    {
        var samples = Samples();
        double? growth = null;
        if (samples.Count >= 2 && samples[^1].AtMs - samples[0].AtMs >= Interval.TotalMilliseconds)
            growth = Math.Max(0, (samples[^1].UsageBytes - samples[0].UsageBytes) / ((samples[^1].AtMs - samples[0].AtMs) / 86_400_000d));
        double? daysLeft = growth is > 0 && free is { } f ? f / growth : null;
        var need = Math.Max(MinReserve, (long)((growth ?? 0) * HorizonDays));
        return new StorageOutlook(free, usage ?? samples.LastOrDefault()?.UsageBytes, growth, daysLeft, need);
    }

    /// <summary>The size of every file under <paramref name="dir"/>; null when it cannot be read.</summary>
    public static long? DirectorySize(string dir)
    {
        try
        {
            return new DirectoryInfo(dir).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true })
                .Sum(f => f.Length);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    private List<StorageSample> Samples()
    {
        if (_samples is not null) return _samples;
        try { _samples = File.Exists(path) ? JsonSerializer.Deserialize<List<StorageSample>>(File.ReadAllText(path)) ?? [] : []; }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { _samples = []; }
        return _samples = _samples.OrderBy(s => s.AtMs).ToList();
    }
}
