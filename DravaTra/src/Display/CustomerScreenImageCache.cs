using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Garvora.Core.Support;

namespace DravaTra.Display;

/// <summary>
/// The customer screen's media kept on disk (<c>customer-screen-images</c>): each web address is fetched once into a
/// file named by its hash, written whole or not at all; a large file (video) is fetched in ranges, resuming after a
/// break.
/// </summary>
public sealed class CustomerScreenImageCache(Func<string> root, Func<string, CancellationToken, Task<byte[]>> download, ICoreLog? log,
    Func<string, string, CancellationToken, Task>? downloadRange = null)
{
    /// <summary>The largest image fetched whole.</summary>
    public const int MaxImageBytes = 20 * 1024 * 1024;

    private const string Cat = "display";

    /// <summary>Fetches a whole file over HTTP(S); refuses one larger than <see cref="MaxImageBytes"/>.</summary>
    public static Func<string, CancellationToken, Task<byte[]>> Http(HttpClient http) => async (url, ct) =>
    {
        using var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        if (resp.Content.Headers.ContentLength is > MaxImageBytes) throw new IOException("The file is too large: " + url);
        var bytes = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        return bytes.Length > MaxImageBytes ? throw new IOException("The file is too large: " + url) : bytes;
    };

    /// <summary>Fetches a file over HTTP(S) into <c>path</c>, going on from a part already fetched (<c>Range</c>).</summary>
    public static Func<string, string, CancellationToken, Task> HttpRange(HttpClient http) => async (url, path, ct) =>
    {
        var part = path + ".part";
        var have = File.Exists(part) ? new FileInfo(part).Length : 0;
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        if (have > 0) req.Headers.Range = new RangeHeaderValue(have, null);
        using var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        var append = have > 0 && resp.StatusCode == System.Net.HttpStatusCode.PartialContent;
        await using (var file = new FileStream(part, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
        await using (var body = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await body.CopyToAsync(file, ct).ConfigureAwait(false);
        File.Move(part, path, overwrite: true);
    };

    /// <summary>The slide due at <paramref name="now"/> when slides of <paramref name="intervalSec"/> seconds began at <paramref name="since"/>.</summary>
    public static int SlideAt(DateTimeOffset since, DateTimeOffset now, int intervalSec, int count)
    {
        if (count <= 0) return 0;
        var elapsed = Math.Max(0, (now - since).TotalSeconds);
        return (int)(Math.Floor(elapsed / Math.Max(1, intervalSec)) % count);
    }

    /// <summary>The file kept for <paramref name="url"/>, where it is or will be.</summary>
    public string PathOf(string url)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)))[..32].ToLowerInvariant();
        var ext = Path.GetExtension(new Uri(url).AbsolutePath) is { Length: > 1 and <= 6 } e && e.Skip(1).All(char.IsLetterOrDigit) ? e.ToLowerInvariant() : "";
        return Path.Combine(root(), hash + ext);
    }

    /// <summary>The local file of <paramref name="url"/>, fetched first when it is not kept yet; null when it cannot be fetched.</summary>
    public async Task<string?> FileAsync(string url, bool large, CancellationToken ct)
    {
        if (!CustomerScreenRules.Web(url)) return null;
        var path = PathOf(url);
        if (File.Exists(path)) return path;
        try
        {
            Directory.CreateDirectory(root());
            if (large && downloadRange is not null) await downloadRange(url, path, ct).ConfigureAwait(false);
            else
            {
                var bytes = await download(url, ct).ConfigureAwait(false);
                var tmp = path + ".tmp";
                await File.WriteAllBytesAsync(tmp, bytes, ct).ConfigureAwait(false);
                File.Move(tmp, path, overwrite: true);
            }
            return path;
        }
        catch (Exception e) when (e is HttpRequestException or IOException or UnauthorizedAccessException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            log?.Warn(Cat, "экран покупателя: файл не загружен " + url, e);
            return null;
        }
    }
}
