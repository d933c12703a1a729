namespace Garvora.Core.Net;

/// <summary>
/// The live order feed over the cloud socket: raises <see cref="OrderMessage"/> for every typed
/// message about orders (a type starting with "order") and <see cref="ConnectedChanged"/> when
/// the socket opens or drops, so a list can refresh at once instead of on its next poll.
/// </summary>
public sealed class WebSocketLiveFeed : IDisposable
{
    private readonly GarvoraWebSocketClient _socket;

    public WebSocketLiveFeed(GarvoraWebSocketClient socket)
    {
        _socket = socket;
        socket.MessageReceived += OnMessage;
        socket.StateChanged += OnState;
    }

    public bool Connected => _socket.State == WsState.Open;

    public event Action<WsMessage>? OrderMessage;
    public event Action<bool>? ConnectedChanged;

    public void Dispose()
    {
        _socket.MessageReceived -= OnMessage;
        _socket.StateChanged -= OnState;
    }

    private void OnMessage(WsMessage m)
    {
        if (m.Type.StartsWith("order", StringComparison.OrdinalIgnoreCase)) OrderMessage?.Invoke(m);
    }

    private void OnState(WsState s) => ConnectedChanged?.Invoke(s == WsState.Open);
}
