/*
 * Callbacks a channel raises on join, disconnect, lease and peer updates, envelopes, relay errors
 * with optional kind and seq, and close.
 */
using System.Text.Json;

namespace Garvora.RemoteSession.Transport;

/// <summary>信道事件接收者。</summary>
public interface IRsChannelListener
{
    void OnJoined(bool peer);
    void OnDisconnected();
    void OnLease(long ttlMs);
    void OnPeer(bool present);
    void OnEnvelope(JsonElement env);
    void OnRelayError(string code, string? kind, int? seq);
    void OnClosed(string reason, string? fatalCode);
}
