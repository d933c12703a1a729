using System.Text.Json.Nodes;
using Garvora.Print.Bridge;

namespace DravaTra.Display;

/// <summary>
/// Keeps the customer display up to date: only the latest frame matters, so frames are sent one at a time and a frame
/// overtaken while one is on its way is dropped; an unchanged frame is not sent again. A frame goes to the bridge's
/// display, else through the cloud (<see cref="Cloud"/>). Changes of route are told to <c>onDiag</c>.
/// </summary>
public sealed class CustomerDisplayPusher(Func<BridgeLink?> link, CustomerDisplayClient client, Action<string>? onDiag = null)
{
    private readonly object _gate = new();
    private JsonObject? _next;
    private string? _sent;
    private bool _sending;
    private string _route = "";

    /// <summary>The cloud path: sends a frame for the location's displays; true when it went out.</summary>
    public Func<JsonObject, CancellationToken, Task<bool>>? Cloud { get; set; }

    /// <summary>Shows plain lines (the total last).</summary>
    public void Update(IReadOnlyList<string> lines) => Update(new JsonObject { ["v"] = 1, ["lines"] = new JsonArray([.. lines.Select(l => (JsonNode?)l)]) });

    /// <summary>Shows a built frame.</summary>
    public void Update(JsonObject frame)
    {
        lock (_gate)
        {
            _next = frame;
            if (_sending) return;
            _sending = true;
        }
        _ = Task.Run(PumpAsync);
    }

    private async Task PumpAsync()
    {
        while (true)
        {
            JsonObject frame;
            lock (_gate)
            {
                if (_next is null) { _sending = false; return; }
                frame = _next;
                _next = null;
            }
            var text = frame.ToJsonString();
            if (text == _sent) continue;
            var route = await SendAsync(frame).ConfigureAwait(false);
            if (route != "none") _sent = text;
            if (route != _route)
            {
                _route = route;
                onDiag?.Invoke("customer display: " + route);
            }
        }
    }

    private async Task<string> SendAsync(JsonObject frame)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        try
        {
            if (link() is { } bridge && await client.SendAsync(bridge, frame, timeout.Token).ConfigureAwait(false)) return "bridge";
        }
        catch (Exception e) when (e is HttpRequestException or IOException or OperationCanceledException or InvalidOperationException)
        {
        }
        try
        {
            return Cloud is { } cloud && await cloud(frame, timeout.Token).ConfigureAwait(false) ? "cloud" : "none";
        }
        catch (Exception e) when (e is HttpRequestException or IOException or OperationCanceledException or InvalidOperationException)
        {
            return "none";
        }
    }
}
