using System.Text.Json.Nodes;
using DravaTra.Design.Model;
using Garvora.Core.Support;

namespace DravaTra.Display;

/// <summary>
/// Keeps the customer screen's idle media ready: on a change of settings it fetches what the new idle screen needs
/// (slides, video and poster, logo) through the cache and reports it once on disk. While the new media load, the
/// old ones stay up and the old mode is reported as held.
/// </summary>
public sealed class CustomerScreenIdleHolder(CustomerScreenImageCache images, ICoreLog? log) : IDisposable
{
    private readonly object _gate = new();
    private CancellationTokenSource? _loading;
    private string? _key;
    private string? _mode;
    private bool _disposed;

    /// <summary>What is ready now.</summary>
    public CustomerScreenIdleShown Shown { get; private set; } = CustomerScreenIdleShown.None;

    /// <summary>Raised from any thread when <see cref="Shown"/> changes.</summary>
    public event Action<CustomerScreenIdleShown>? Changed;

    /// <summary>The idle screen to have ready: its settings (null: none), its video and the place's logo.</summary>
    public void Update(JsonObject? idle, CustomerScreenVideo? video, string? logoUrl)
    {
        var key = (idle?.ToJsonString() ?? "") + "|" + video + "|" + logoUrl;
        CancellationTokenSource loading;
        lock (_gate)
        {
            if (_disposed || key == _key) return;
            _key = key;
            _loading?.Cancel();
            _loading = loading = new CancellationTokenSource();
        }
        var mode = idle is null ? null : PosDesignJson.Str(idle["mode"]) ?? "logo";
        var previous = _mode;
        _mode = mode;
        var needsMedia = mode is "images" or "video" || logoUrl is not null;
        if (!needsMedia)
        {
            Publish(CustomerScreenIdleShown.None with { IntervalSec = Interval(idle) });
            return;
        }
        if (previous is not null && previous != mode) Publish(Shown with { HeldMode = previous });
        _ = LoadAsync(idle, mode, video, logoUrl, loading.Token);
    }

    private async Task LoadAsync(JsonObject? idle, string? mode, CustomerScreenVideo? video, string? logoUrl, CancellationToken ct)
    {
        try
        {
            var slides = new List<string>();
            if (mode == "images")
                foreach (var url in PosDesignJson.Strings(idle?["images"]))
                    if (await images.FileAsync(url, false, ct).ConfigureAwait(false) is { } file) slides.Add(file);
            string? clip = null, poster = null;
            if (mode == "video" && video is not null)
            {
                poster = video.PosterUrl is { } p ? await images.FileAsync(p, false, ct).ConfigureAwait(false) : null;
                clip = await images.FileAsync(video.Url, true, ct).ConfigureAwait(false);
            }
            var logo = logoUrl is null ? null : await images.FileAsync(logoUrl, false, ct).ConfigureAwait(false);
            if (!ct.IsCancellationRequested) Publish(new CustomerScreenIdleShown(slides, Interval(idle), clip, poster, logo, null));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception e) when (e is IOException or HttpRequestException or UnauthorizedAccessException)
        {
            log?.Warn("display", "экран покупателя: заставка не загружена", e);
        }
    }

    private static int Interval(JsonObject? idle) => Math.Clamp(PosDesignJson.Int(idle?["intervalSec"]) ?? 8, 3, 60);

    private void Publish(CustomerScreenIdleShown shown)
    {
        lock (_gate)
        {
            if (_disposed || shown == Shown) return;
            Shown = shown;
        }
        Changed?.Invoke(shown);
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _loading?.Cancel();
        }
    }
}
