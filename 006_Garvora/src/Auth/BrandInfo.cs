using Garvora.Core.Config;

namespace Garvora.Auth;

/// <summary>
/// The signed-in brand record: the circuit it lives on and the cloud addresses every client
/// reads (REST API, WebSocket, back-office web).
/// </summary>
public sealed record BrandInfo
{
    public required BrandCircuit Circuit { get; init; }

    /// <summary>Base URL of the cloud REST API.</summary>
    public required string ApiBase { get; init; }

    /// <summary>URL of the cloud WebSocket.</summary>
    public required string WsUrl { get; init; }

    /// <summary>Base URL of the back-office web app; also the Origin of browser-like sockets.</summary>
    public required string AdminWebBase { get; init; }
}
