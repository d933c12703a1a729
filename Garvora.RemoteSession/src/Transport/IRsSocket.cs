/*
 * Text-message socket contract: connect with a URI and origin, send and receive whole strings,
 * then close with a reason or abort.
 */
namespace Garvora.RemoteSession.Transport;

/// <summary>文本套接字（注入边）。</summary>
public interface IRsSocket : IDisposable
{
    Task ConnectAsync(Uri uri, string origin, CancellationToken ct);
    Task SendAsync(string text, CancellationToken ct);
    Task<string> ReceiveAsync(CancellationToken ct);
    Task CloseAsync(string reason);
    void Abort();
}
