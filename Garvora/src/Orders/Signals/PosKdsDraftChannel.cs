using System.Text.Json.Nodes;

namespace Garvora.Orders.Signals;

/// <summary>Where the order controller sends the live KDS draft: the send itself, whether any path is open, and the draft settings.</summary>
public sealed class PosKdsDraftChannel
{
    public required Func<JsonObject, CancellationToken, Task> Send { get; init; }
    public required Func<bool> Online { get; init; }
    public required Func<CancellationToken, Task<KdsDraftConfig?>> LoadConfig { get; init; }
}
