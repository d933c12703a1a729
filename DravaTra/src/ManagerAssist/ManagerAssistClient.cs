using System.Text.Json.Nodes;
using Garvora.Orders.Data;

namespace DravaTra.ManagerAssist;

/// <summary>
/// Calls the managers on shift to the register: <c>POST /pos/manager-assist</c> with the location, the cashier
/// and a message; the reply says how many were notified (<c>{"called": n}</c>). One call at a time, then a
/// cooldown of <see cref="ManagerAssistLogic.Cooldown"/>; a 429 from the server also counts as cooling down.
/// </summary>
public sealed class ManagerAssistClient(AssistPorts ports, Func<bool> online, Func<DateTimeOffset>? now)
{
    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);
    private DateTimeOffset? _sentAt;
    private int _busy;

    public bool Busy => Volatile.Read(ref _busy) != 0;

    public bool CoolingDown => _sentAt is { } at && _now() - at < ManagerAssistLogic.Cooldown;

    public async Task<AssistOutcome> CallAsync(string locationId, string? locationName, string? cashier, string message, CancellationToken ct)
    {
        if (CoolingDown) return new(AssistOutcomeKind.Cooldown);
        if (!online()) return new(AssistOutcomeKind.Offline);
        if (Interlocked.Exchange(ref _busy, 1) != 0) return new(AssistOutcomeKind.Busy);
        try
        {
            var reply = await ports.Post("/pos/manager-assist", new JsonObject
            {
                ["locationId"] = locationId, ["locationName"] = locationName, ["cashier"] = cashier, ["message"] = message,
            }, ct).ConfigureAwait(false);
            var called = reply?["called"] is JsonValue v && v.TryGetValue<int>(out var n) ? n : 0;
            if (called <= 0) return new(AssistOutcomeKind.Nobody);
            _sentAt = _now();
            return new(AssistOutcomeKind.Sent, called);
        }
        catch (StaffApiException e) when (e.Status == 429)
        {
            _sentAt = _now();
            return new(AssistOutcomeKind.Cooldown);
        }
        catch (StaffApiException e) { return new(AssistOutcomeKind.Failed, 0, e.ErrorCode ?? "http_" + e.Status); }
        catch (HttpRequestException) { return new(AssistOutcomeKind.Offline); }
        finally { Volatile.Write(ref _busy, 0); }
    }
}
