using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Garvora.Core.Resources;

/// <summary>
/// Menu photos on disk: one file per photo URL (named by the URL's hash) under the cache folder.
/// A photo is fetched once and then served from disk; <see cref="Prefetch"/> brings the whole
/// menu down in the background and refreshes files older than a day, raising
/// <see cref="Changed"/> when a photo's bytes changed. The folder is kept within the disk target
/// of the resource budget (256 MiB without one): photos the current menu no longer shows leave
/// first, then the longest unused.
/// </summary>
public sealed class MenuPhotoCache
{
    private const long DefaultMaxBytes = 256L * 1024 * 1024;
    private static readonly TimeSpan RefreshAfter = TimeSpan.FromDays(1);

    private readonly Func<string> _directory;
    private readonly Func<string, CancellationToken, Task<byte[]?>> _fetch;
    private readonly Func<ResourceBudget?>? _maxBytesProvider;
    private readonly ConcurrentDictionary<string, Task<string?>> _inflight = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, DateTime> _used = new(StringComparer.Ordinal);
    private readonly SemaphoreSlim _prefetchLock = new(1, 1);
    private volatile HashSet<string> _menu = new(StringComparer.Ordinal);

    /// <param name="directory">The cache folder, asked on every use (it is created when missing).</param>
    /// <param name="fetch">Downloads a photo; null when the server has none.</param>
    /// <param name="maxBytesProvider">The live budget whose <see cref="ResourceBudget.DiskPhotoTargetBytes"/> caps the folder.</param>
    public MenuPhotoCache(Func<string> directory, Func<string, CancellationToken, Task<byte[]?>> fetch,
        Func<ResourceBudget?>? maxBytesProvider = null)
    {
        _directory = directory;
        _fetch = fetch;
        _maxBytesProvider = maxBytesProvider;
    }

    /// <summary>A photo's URL whose file was written again with different bytes.</summary>
    public event Action<string>? Changed;

    /// <summary>Downloads over <paramref name="http"/>: the body of a success status, null otherwise.</summary>
    public static Func<string, CancellationToken, Task<byte[]?>> Http(HttpClient http) => async (url, ct) =>
    {
        using var response = await http.GetAsync(url, ct).ConfigureAwait(false);
        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false) : null;
    };

    /// <summary>The local file of <paramref name="url"/> when it is already on disk, else null; no download.</summary>
    public string? Cached(string url)
    {
        var path = PathOf(url);
        if (path is null || !File.Exists(path)) return null;
        _used[path] = DateTime.UtcNow;
        return path;
    }

    /// <summary>The local file of <paramref name="url"/>, downloading it first when needed; null when it cannot be had.</summary>
    public Task<string?> GetAsync(string url, CancellationToken ct = default) =>
        Cached(url) is { } path ? Task.FromResult<string?>(path) : FetchAsync(url, false, ct);

    /// <summary>Downloads, in the background and one at a time, the menu's photos that are missing or older than a day, then trims the folder.</summary>
    public void Prefetch(IReadOnlyList<string> urls)
    {
        var list = urls.Where(u => PathOf(u) is not null).Distinct(StringComparer.Ordinal).ToList();
        _menu = list.Select(u => PathOf(u)!).ToHashSet(StringComparer.Ordinal);
        _ = Task.Run(async () =>
        {
            await _prefetchLock.WaitAsync().ConfigureAwait(false);
            try
            {
                foreach (var url in list)
                {
                    var path = PathOf(url)!;
                    var stale = !File.Exists(path) || DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > RefreshAfter;
                    if (stale) await FetchAsync(url, true, CancellationToken.None).ConfigureAwait(false);
                }
                Trim();
            }
            finally { _prefetchLock.Release(); }
        });
    }

    private Task<string?> FetchAsync(string url, bool refresh, CancellationToken ct)
    {
        var task = _inflight.GetOrAdd(url, u => DownloadAsync(u, refresh, ct));
        _ = task.ContinueWith(_ => _inflight.TryRemove(new KeyValuePair<string, Task<string?>>(url, task)), TaskScheduler.Default);
        return task;
    }

    private async Task<string?> DownloadAsync(string url, bool refresh, CancellationToken ct)
    {
        var path = PathOf(url);
        if (path is null) return null;
        byte[]? bytes;
        try { bytes = await _fetch(url, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            return File.Exists(path) ? path : null;
        }
        if (bytes is not { Length: > 0 }) return File.Exists(path) ? path : null;
        try
        {
            var had = File.Exists(path);
            if (had && (await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false)).AsSpan().SequenceEqual(bytes))
            {
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
                return path;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            await File.WriteAllBytesAsync(temp, bytes, ct).ConfigureAwait(false);
            File.Move(temp, path, overwrite: true);
            _used[path] = DateTime.UtcNow;
            if (had && refresh) Changed?.Invoke(url);
            if (!refresh) Trim();
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return File.Exists(path) ? path : null;
        }
    }

    private void Trim()
    {
        var max = _maxBytesProvider?.Invoke()?.DiskPhotoTargetBytes is > 0 and var target ? target : DefaultMaxBytes;
        try
        {
            var dir = new DirectoryInfo(_directory());
            if (!dir.Exists) return;
            var files = dir.GetFiles().ToList();
            var total = files.Sum(f => f.Length);
            if (total <= max) return;
            var menu = _menu;
            foreach (var f in files.OrderBy(f => menu.Contains(f.FullName))
                         .ThenBy(f => _used.TryGetValue(f.FullName, out var at) && at > f.LastWriteTimeUtc ? at : f.LastWriteTimeUtc))
            {
                if (total <= max) break;
                var size = f.Length;
                try { f.Delete(); total -= size; _used.TryRemove(f.FullName, out _); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { continue; }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }
    }

    private string? PathOf(string? url)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
        var ext = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
        if (ext is not (".webp" or ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp")) ext = ".img";
        var name = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(url)))[..32];
        return Path.GetFullPath(Path.Combine(_directory(), name + ext));
    }
}
