/*
 * GetAsync is the one request path: it builds the URL, gets an ID token from the supplied delegate
 * for each request and maps a 404 to a missing file. The three public reads differ only in what
 * they take from the reply: raw bytes, UTF-8 text, or text with the ETag header.
 */
using System.Net;
using System.Text;
using Garvora.Auth.Net;
using Garvora.Platform.Paths;

namespace Garvora.Auth.Storage;

/// <summary>
/// The signed-in session's object storage: <c>GET {ApiBase}/storage/{bucket}/{key}</c> with the
/// person's ID token. A key the bucket does not hold throws <see cref="FileNotFoundException"/>;
/// any other refusal throws <see cref="HttpRequestException"/> with its status.
/// </summary>
public sealed class CloudStorage(AuthHttp http, Func<BrandInfo> brand, Func<CancellationToken, Task<string>> idToken) : IS3ConditionalStoring
{
    public async Task<byte[]> GetBytesAsync(string bucket, string key, CancellationToken ct) =>
        (await GetAsync(bucket, key, ct).ConfigureAwait(false)).Body;

    public async Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
        Encoding.UTF8.GetString(await GetBytesAsync(bucket, key, ct).ConfigureAwait(false));

    public async Task<(string Text, string? ETag)> DownloadTextWithEtagAsync(string bucket, string key, CancellationToken ct)
    {
        var reply = await GetAsync(bucket, key, ct).ConfigureAwait(false);
        return (Encoding.UTF8.GetString(reply.Body), reply.Header("ETag"));
    }

    private async Task<AuthReply> GetAsync(string bucket, string key, CancellationToken ct)
    {
        // The bucket is escaped whole, but the key is escaped per segment so its slashes stay path
        // separators; key "menus/a b.json" becomes "menus/a%20b.json".
        var url = brand().ApiBase.TrimEnd('/') + "/storage/" + Uri.EscapeDataString(bucket) + "/"
                  + string.Join('/', key.Split('/').Select(Uri.EscapeDataString));
        // The token is awaited first, so a refused or failed token throws before any storage
        // request is sent.
        var reply = await http.SendAsync(HttpMethod.Get, url, null, null, await idToken(ct).ConfigureAwait(false), null, ct)
            .ConfigureAwait(false);
        // This check comes before the success check, so a missing key is a FileNotFoundException
        // rather than an HttpRequestException.
        if (reply.Status == 404) throw new FileNotFoundException("not in " + bucket, key);
        if (!reply.IsSuccess)
            throw new HttpRequestException($"storage {bucket}/{key}: {reply.Status}", null, (HttpStatusCode)reply.Status);
        return reply;
    }
}
