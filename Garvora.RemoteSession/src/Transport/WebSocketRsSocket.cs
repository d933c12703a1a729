using System.IO;
using System.Net.WebSockets;
using System.Text;

namespace Garvora.RemoteSession.Transport;

/// <summary>
/// Production adapter for the transport socket over
/// System.Net.WebSockets.ClientWebSocket (protocol 1.4, no external packages).
/// Messages (text frames) are whole-UTF-8-decoded in ReceiveAsync; masking,
/// continuations and ping/pong are ClientWebSocket's job. The Origin request
/// header is set when given. KeepAliveInterval is set to zero, so the client
/// sends no keep-alive pings of its own.
/// </summary>
public sealed class WebSocketRsSocket : IRsSocket, IDisposable
{
    private readonly ClientWebSocket _ws = new();

    public async Task ConnectAsync(Uri uri, string? origin, CancellationToken ct)
    {
        // Headers and options must be set before ConnectAsync. ClientWebSocket does not allow
        // changing them afterwards.
        if (origin != null) _ws.Options.SetRequestHeader("Origin", origin);
        _ws.Options.KeepAliveInterval = TimeSpan.Zero; // no client keep-alive pings
        await _ws.ConnectAsync(uri, ct).ConfigureAwait(false);
    }

    public Task SendAsync(string text, CancellationToken ct) =>
        _ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, endOfMessage: true, ct);

    public async Task<string?> ReceiveAsync(CancellationToken ct)
    {
        var buf = new byte[16 * 1024]; // read in 16 KiB chunks, reassembled up to 128 KiB
        using var ms = new MemoryStream();
        while (true)
        {
            var res = await _ws.ReceiveAsync(new ArraySegment<byte>(buf), ct).ConfigureAwait(false);
            // A Close frame gives null, which tells the caller the peer closed.
            if (res.MessageType == WebSocketMessageType.Close) return null;
            ms.Write(buf, 0, res.Count);
            // Over 128 KiB the method returns "" right away. The rest of that message is left
            // unread.
            if (ms.Length > 128 * 1024) return ""; // over the cap: reported as a protocol violation (4.1)
            // Decoding happens only after the whole message is put back together, so a multi-byte
            // character split across chunks is decoded correctly.
            if (res.EndOfMessage) return DecodeUtf8(ms);
        }
    }

    /// <summary>Bounded best-effort close (2.7): 3 s or simply abandoned.</summary>
    public async Task CloseAsync(string reason)
    {
        try
        {
            // The token bounds the close handshake to 3 seconds. A timeout is swallowed below.
            using var t = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            // A close frame is sent only while the socket is open. In any other state nothing is
            // sent.
            if (_ws.State == WebSocketState.Open)
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, reason, t.Token)
                    .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or ObjectDisposedException) { }
    }

    // Abort tears the connection down at once, so a pending receive fails out
    // instead of waiting for a close frame from the server.
    public void Abort() => _ws.Abort();

    public void Dispose()
    {
        _ws.Dispose();
    }

    /// <summary>Whole-message UTF-8 decode; bad bytes become U+FFFD.</summary>
    internal static string DecodeUtf8(MemoryStream m) =>
        Encoding.UTF8.GetString(m.GetBuffer(), 0, (int)m.Length);
}
