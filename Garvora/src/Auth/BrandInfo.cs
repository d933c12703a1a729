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

    /// <summary>The brand's own web domain (<c>https://{Domain}/apps/bridge</c>, phone pair links).</summary>
    public string Domain { get; init; } = "";

    /// <summary>Base URL of the download CDN (bridge installer manifest and files).</summary>
    public string CdnBase { get; init; } = "";

    /// <summary>Base URL of menu photos (<c>{ImagesBase}/{prefix}/menu-photos/{itemId}/medium.webp</c>).</summary>
    public string ImagesBase { get; init; } = "";

    /// <summary>Object-storage bucket of the account's data and settings files.</summary>
    public string DataBucket { get; init; } = "";

    /// <summary>Object-storage bucket of the order files and their actions.</summary>
    public string OrdersBucket { get; init; } = "";
}
