using System.Text.Json.Nodes;
using DravaTra.Controller;

namespace DravaTra.Money;

/// <summary>Rules of the pay-by-QR flow.</summary>
public static class QrPayFlow
{
    private static readonly string[] Live = ["active", "connected", "ok", "enabled"];

    /// <summary>True when the ticket has lines not sent yet: a QR or link pays the saved bill only.</summary>
    public static bool UnsentNew(TakingUi ui) =>
        ui.Lines.Any(l => ui.SentLines.All(s => s.LineId != l.LineId));

    /// <summary>True when the saved order still has money due (not paid, not refunded, above zero).</summary>
    public static bool MoneyDue(TakingUi ui) =>
        ui.TargetOrder is { TotalAmount: > 0.004 } o && o.PaymentStatus is not ("paid" or "refunded");

    /// <summary>
    /// The online payment providers ready at the location: none when online payment is off;
    /// otherwise those whose status (a string, or an object with "status"/"enabled") is live.
    /// Statuses may sit at the top level or under "providers".
    /// </summary>
    public static IReadOnlyList<string> Providers(bool enabled, JsonObject? statuses)
    {
        if (!enabled || statuses is null) return [];
        var map = statuses["providers"] as JsonObject ?? statuses;
        var ready = new List<string>();
        foreach (var (id, node) in map)
        {
            var live = node switch
            {
                JsonValue v when v.TryGetValue<string>(out var s) => Live.Contains(s, StringComparer.OrdinalIgnoreCase),
                JsonValue v when v.TryGetValue<bool>(out var b) => b,
                JsonObject o => o["enabled"] is JsonValue e && e.TryGetValue<bool>(out var on) ? on
                    : o["status"]?.ToString() is { } st && Live.Contains(st, StringComparer.OrdinalIgnoreCase),
                _ => false,
            };
            if (live) ready.Add(id);
        }
        return ready;
    }
}
