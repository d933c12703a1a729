namespace Garvora.Print.Bridge;

/// <summary>
/// Where a bridge call goes: the local bridge on 127.0.0.1 (plain HTTP, no token) or a paired LAN
/// bridge (HTTPS pinned to <see cref="Fingerprint"/>, bearer <see cref="Token"/>).
/// </summary>
public sealed record BridgeLink(string Host, int Port, string Token, string? Fingerprint)
{
    public const string LoopbackHost = "127.0.0.1";

    /// <summary>The local bridge on this computer.</summary>
    public static BridgeLink Loopback(int port) => new(LoopbackHost, port, "", null);

    public string BaseUrl => Device.Bridge.LanHttp.BaseUrl(Host, Port, Fingerprint);
}
