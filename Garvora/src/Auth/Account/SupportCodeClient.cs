using System.Net.Http;
using System.Text;
using System.Text.Json;
using Garvora.Auth.Net;

namespace Garvora.Auth.Account;

/// <summary>
/// The account's remote-support code: read from <c>GET {ApiBase}/remote/code</c> and kept in a
/// local file per account, so the last known code shows while offline.
/// </summary>
public sealed class SupportCodeClient(AuthHttp http, string cachePath,
    Func<CancellationToken, Task<string>> apiBase, Func<CancellationToken, Task<string>> token,
    Func<CancellationToken, Task<string>> origin, Func<string?> account)
{
    private sealed record CacheFile(string Account, string Code);

    /// <summary>The cached code of the current account; null when none is cached or the file is unreadable.</summary>
    public string? Cached()
    {
        try
        {
            var c = JsonSerializer.Deserialize<CacheFile>(File.ReadAllText(cachePath));
            return c is not null && account() is { } a && c.Account == a ? c.Code : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    /// <summary>The account's current code from the cloud, also written to the cache. Throws
    /// <see cref="HttpRequestException"/> when the server refuses or answers without a code.</summary>
    public async Task<string> LoadAsync(CancellationToken ct = default)
    {
        var headers = new Dictionary<string, string>();
        if ((await origin(ct).ConfigureAwait(false))?.Trim().TrimEnd('/') is { Length: > 0 } o) headers["Origin"] = o;
        var r = await http.SendAsync(HttpMethod.Get, (await apiBase(ct).ConfigureAwait(false)).TrimEnd('/') + "/remote/code",
            null, null, await token(ct).ConfigureAwait(false), headers, ct).ConfigureAwait(false);
        if (r.Status is < 200 or > 299) throw new HttpRequestException("support code: HTTP " + r.Status);
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(r.Body));
        var code = doc.RootElement.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String ? c.GetString() : null;
        if (string.IsNullOrEmpty(code)) throw new HttpRequestException("support code: no code");
        if (account() is { } a)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(cachePath))!);
            await File.WriteAllTextAsync(cachePath, JsonSerializer.Serialize(new CacheFile(a, code)), ct).ConfigureAwait(false);
        }
        return code;
    }
}
