using System.Text.Json.Nodes;
using Garvora.Print.Bridge;

namespace DravaTra.Display;

/// <summary>Puts a frame on the customer display attached to the bridge (<c>POST /display</c>).</summary>
public sealed class CustomerDisplayClient(BridgePrintClient? bridge = null)
{
    private readonly BridgePrintClient _bridge = bridge ?? new BridgePrintClient(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5));

    /// <summary>Whether the bridge took the frame (answered 2xx).</summary>
    public async Task<bool> SendAsync(BridgeLink link, JsonObject frame, CancellationToken ct) =>
        await _bridge.PostJsonAsync(link, "/display", frame, ct).ConfigureAwait(false) is BridgeHttpReply.Answered { Status: >= 200 and < 300 };
}
