namespace Garvora.RemoteSession.Http;

/// <summary>Opens a text WebSocket to the relay; the platform decides the handshake headers.</summary>
public interface IWsTransport
{
    Task<IWsConnection> ConnectAsync(Uri uri, CancellationToken ct);
}
