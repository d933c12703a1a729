namespace Garvora.RemoteSession.Http;

/// <summary>One open text WebSocket: whole-message send and receive, close on dispose.</summary>
public interface IWsConnection : IAsyncDisposable
{
    /// <summary>The peer's close status, null until its close frame arrived.</summary>
    int? CloseCode { get; }

    Task SendTextAsync(string text, CancellationToken ct);

    /// <summary>The next whole text message; null once the socket closed.</summary>
    Task<string?> ReceiveTextAsync(CancellationToken ct);
}
