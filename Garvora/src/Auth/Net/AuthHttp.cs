using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Garvora.Auth.Net;

/// <summary>
/// The signed-in client's HTTP sender: one request with an optional bearer token and extra
/// headers, answered with the raw status, body and headers. Non-2xx statuses are replies, not
/// exceptions; only a failed send throws.
/// </summary>
public sealed class AuthHttp(HttpClient client)
{
    public AuthHttp() : this(new HttpClient { Timeout = TimeSpan.FromSeconds(30) }) { }

    /// <summary>The client the requests go through (shared with the session's other cloud APIs).</summary>
    public HttpClient Client => client;

    public async Task<AuthReply> SendAsync(HttpMethod method, string url, byte[]? content, string? contentType,
        string? bearer, IReadOnlyDictionary<string, string>? headers, CancellationToken ct = default)
    {
        using var req = new HttpRequestMessage(method, url);
        if (content is not null)
        {
            req.Content = new ByteArrayContent(content);
            if (contentType is not null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }
        if (!string.IsNullOrEmpty(bearer)) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        foreach (var (name, value) in headers ?? new Dictionary<string, string>())
            req.Headers.TryAddWithoutValidation(name, value);
        using var res = await client.SendAsync(req, ct).ConfigureAwait(false);
        var body = await res.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var h in res.Headers.Concat(res.Content.Headers)) all[h.Key] = string.Join(", ", h.Value);
        return new AuthReply((int)res.StatusCode, body, all);
    }

    /// <summary>POSTs <paramref name="body"/> as JSON with an optional bearer token and extra headers.</summary>
    public Task<AuthReply> PostJsonAsync(string url, JsonNode body, string? token, CancellationToken ct = default,
        IReadOnlyDictionary<string, string>? headers = null) =>
        SendAsync(HttpMethod.Post, url, Encoding.UTF8.GetBytes(body.ToJsonString()), "application/json", token, headers, ct);

    /// <summary>
    /// True when the error means the cloud could not be reached (no connection, DNS, socket, I/O or
    /// a timeout), not that it answered with a refusal.
    /// </summary>
    public static bool IsNetwork(Exception error) => error switch
    {
        FileNotFoundException or DirectoryNotFoundException => false,
        HttpRequestException { StatusCode: null } or SocketException or IOException or TimeoutException => true,
        TaskCanceledException t => t.InnerException is TimeoutException,
        AggregateException a => a.InnerExceptions.Any(IsNetwork),
        _ => error.InnerException is { } inner && IsNetwork(inner),
    };
}
