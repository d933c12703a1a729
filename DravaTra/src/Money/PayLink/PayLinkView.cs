using System.Globalization;

namespace DravaTra.Money.PayLink;

/// <summary>A payment link of an order as the server reports it: the URL, its state ("active", "paid", "cancelled", "expired"), expiry and how it was sent.</summary>
public sealed class PayLinkView(string url, string state, string expiresAt, string? channel = null)
{
    public string Url { get; } = url;
    public string State { get; } = state;
    /// <summary>ISO time the link stops working.</summary>
    public string ExpiresAt { get; } = expiresAt;
    /// <summary>"email", "sms" or "qr".</summary>
    public string? Channel { get; } = channel;

    /// <summary>The state at <paramref name="now"/>: an active link past its expiry counts as "expired".</summary>
    public string EffectiveState(DateTimeOffset now) =>
        State == "active" && PosPayLink.ParseIso(ExpiresAt) is { } until && until <= now ? "expired" : State;

    /// <summary>A link from a server reply (<c>url</c>, <c>state</c>, <c>expiresAt</c>, <c>channel</c>); null without a URL.</summary>
    public static PayLinkView? Of(System.Text.Json.Nodes.JsonNode? node) =>
        node?["url"]?.ToString() is { Length: > 0 } url
            ? new PayLinkView(url, node["state"]?.ToString() ?? "active",
                node["expiresAt"]?.ToString() ?? DateTimeOffset.UtcNow.AddDays(1).ToString("O", CultureInfo.InvariantCulture),
                node["channel"]?.ToString())
            : null;
}
