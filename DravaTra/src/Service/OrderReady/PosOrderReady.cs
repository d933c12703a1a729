using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money.PayLink;
using DravaTra.OrderLifecycle;
using Garvora.Core.Models;

namespace DravaTra.Service.OrderReady;

/// <summary>Calling ready orders: which orders can be called, the number the guest hears, the board frame and the "ready" patch.</summary>
public static class PosOrderReady
{
    /// <summary>Orders older than this are no longer called.</summary>
    public static readonly TimeSpan CallWindow = TimeSpan.FromHours(12);

    /// <summary>
    /// The number as the board calls it: "#0042" → "42"; letters and digits ("A12") are kept upper-cased. Null when
    /// nothing callable is left or it is longer than 8 characters.
    /// </summary>
    public static string? NormalizeNumber(string? raw)
    {
        var s = string.Concat((raw ?? "").Where(c => !char.IsWhiteSpace(c) && c != '#')).ToUpperInvariant();
        if (s.Length == 0 || s.Length > 8 || !s.All(char.IsAsciiLetterOrDigit)) return null;
        if (s.All(char.IsAsciiDigit)) s = s.TrimStart('0');
        return s.Length == 0 ? null : s;
    }

    /// <summary>The socket frame that calls the number on the location's board; null without a folder or a callable number.</summary>
    public static string? CallFrame(string? domain, string number) =>
        string.IsNullOrWhiteSpace(domain) || NormalizeNumber(number) is not { } n ? null
            : new JsonObject { ["type"] = "queue.call", ["data"] = new JsonObject { ["domain"] = domain, ["number"] = n } }.ToJsonString();

    /// <summary>
    /// The location's orders that can still be called, oldest first: not handed over, not closed or cancelled, with a
    /// number, from the last <see cref="CallWindow"/>; delivery orders only with <paramref name="includeDelivery"/>.
    /// </summary>
    public static IEnumerable<PosCallOrder> Callable(IReadOnlyList<OrderSummary> orders, string locationId, DateTimeOffset now,
        bool includeDelivery) =>
        orders
            .Where(o => o.LocationId == locationId && o.OrderNumber > 0 && !o.HandedOver
                && OrderStatuses.Normalize(o.Status) is not ("cancelled" or "completed" or "closed" or "draft" or "served" or "delivered")
                && (includeDelivery || !string.Equals(o.OrderType, "delivery", StringComparison.OrdinalIgnoreCase))
                && (Created(o) is not { } at || now - at <= CallWindow))
            .OrderBy(o => Created(o) ?? DateTimeOffset.MinValue).ThenBy(o => o.OrderNumber)
            .Select(o => new PosCallOrder(o.OrderNumber.ToString(CultureInfo.InvariantCulture), o,
                OrderStatuses.Normalize(o.Status) == "ready" ? PosCallState.Ready : PosCallState.Preparing));

    /// <summary>
    /// The patch that marks the order ready: the status, and each line still cooking as ready. Null when the order is
    /// ready already (or closed) and no line waits.
    /// </summary>
    public static JsonObject? ReadySignal(string? status, IReadOnlyList<OrderItem>? items)
    {
        var st = OrderStatuses.Normalize(status);
        if (st is "cancelled" or "completed" or "closed") return null;
        var lines = (items ?? []).Where(i => (i.WorkflowStatus ?? "new") is not ("ready" or "served" or "cancelled")).ToList();
        if (st == "ready" && lines.Count == 0) return null;
        var patch = new JsonObject { ["status"] = "ready" };
        if (lines.Count > 0)
            patch["items"] = new JsonArray([.. lines.Select(i => (JsonNode?)new JsonObject { ["lineId"] = i.LineId, ["workflowStatus"] = "ready" })]);
        return patch;
    }

    /// <summary>The board part of the location settings (<c>queueBoard: {enabled, includeDelivery}</c>); off when it has none.</summary>
    public static PosQueueBoard BoardOf(string text)
    {
        JsonObject? b = null;
        try { b = (JsonNode.Parse(text) as JsonObject)?["queueBoard"] as JsonObject; }
        catch (JsonException) { }
        static bool On(JsonNode? n) => n is JsonValue v && v.TryGetValue(out bool x) && x;
        return new PosQueueBoard(On(b?["enabled"]), On(b?["includeDelivery"]));
    }

    /// <summary>The admin page where the board is set up.</summary>
    public static string IntegrationsUrl(string adminWebBase, string locale) =>
        $"{adminWebBase.TrimEnd('/')}/{Lang(locale)}/integrations?tab=queue-board";

    private static string Lang(string? locale) => string.IsNullOrWhiteSpace(locale) ? "en" : locale.Split('-', '_')[0].ToLowerInvariant();

    private static DateTimeOffset? Created(OrderSummary o) =>
        DateTimeOffset.TryParse(o.CreatedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;
}
