namespace Garvora.Core.Net;

/// <summary>State of the cloud WebSocket. <see cref="Connected"/> is another name of <see cref="Open"/>.</summary>
public enum WsState
{
    Closed,
    Connecting,
    Open,
    Connected = Open,
}
