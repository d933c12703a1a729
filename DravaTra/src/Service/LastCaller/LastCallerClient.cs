using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Orders.Data;

namespace DravaTra.Service.LastCaller;

/// <summary>
/// The location's calls and callers. The call journal the telephony writes is read from the orders bucket
/// (<c>users/{owner}/calls/{loc}.json</c>, <c>{"calls":[{id, phone, startedAt, endedAt, line, claimedByName, orderId}]}</c>);
/// the guest directory (<c>GET {ApiBase}/guests/by-phone</c>) names a caller, the last delivery order of a number
/// (<c>GET {ApiBase}/guests/last-delivery</c>) gives its address, and <c>POST {ApiBase}/calls/outcome</c> ties a call to
/// the order made from it.
/// </summary>
public sealed class LastCallerClient
{
    private readonly StaffApi _api;
    private readonly IS3Storing _storage;
    private readonly SessionManager _sessions;
    private readonly Func<string, string, CancellationToken, Task<OrderFile>> _details;
    private readonly Func<string, string, CancellationToken, Task<JsonObject?>> _pii;

    private LastCallerClient(StaffApi api, IS3Storing storage, SessionManager sessions,
        Func<string, string, CancellationToken, Task<OrderFile>> details, Func<string, string, CancellationToken, Task<JsonObject?>> pii) =>
        (_api, _storage, _sessions, _details, _pii) = (api, storage, sessions, details, pii);

    /// <param name="details">Reads an order's file (folder, order id).</param>
    /// <param name="pii">Reads an order's guest data (folder, order id); null when it has none.</param>
    public static LastCallerClient Of(StaffApi api, IS3Storing storage, SessionManager sessions,
        Func<string, string, CancellationToken, Task<OrderFile>> details, Func<string, string, CancellationToken, Task<JsonObject?>> pii) =>
        new(api, storage, sessions, details, pii);

    /// <summary>The location's call journal, newest first; <see cref="CallerLiveOutcome.NoJournal"/> when it keeps none.</summary>
    public async Task<CallerLiveOutcome> LiveAsync(string owner, string locationId, CancellationToken ct)
    {
        string text;
        try { text = await _storage.DownloadTextAsync(_sessions.Brand.OrdersBucket, $"users/{owner}/calls/{locationId}.json", ct).ConfigureAwait(false); }
        catch (FileNotFoundException) { return new CallerLiveOutcome.NoJournal(); }
        catch (Exception e) when (e is HttpRequestException or IOException) { return new CallerLiveOutcome.Unavailable(e.Message); }
        try { return new CallerLiveOutcome.Done(CallsOf(JsonNode.Parse(text))); }
        catch (JsonException e) { return new CallerLiveOutcome.Unavailable(e.Message); }
    }

    /// <summary>Parses the call journal; calls without an id, a number or a start time are skipped.</summary>
    public static IReadOnlyList<CallerCall> CallsOf(JsonNode? root) =>
    [
        .. ((root as JsonArray) ?? root?["calls"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(o => Str(o["id"]) is { } id && Str(o["phone"]) is { } phone && Time(o["startedAt"]) is { } at
                ? new CallerCall(id, phone, at, Time(o["endedAt"]), Str(o["line"]), Str(o["claimedByName"]), Str(o["orderId"]))
                : null)
            .OfType<CallerCall>()
            .OrderByDescending(c => c.StartedAt),
    ];

    /// <summary>The directory's guest for the number; null when it knows none or cannot be asked now.</summary>
    public async Task<CallerIdentity?> IdentityAsync(string owner, string phone, CancellationToken ct)
    {
        try
        {
            var o = await _api.GetAsync($"guests/by-phone?ownerId={Esc(owner)}&phone={Esc(phone)}", ct).ConfigureAwait(false) as JsonObject;
            var g = o?["guest"] as JsonObject ?? o;
            if (g is null || (Str(g["name"]) is null && g["totalOrders"] is null)) return null;
            return new CallerIdentity(Str(g["name"]), g["totalOrders"] is JsonValue v && v.TryGetValue(out double n) ? (int)n : 0);
        }
        catch (StaffApiException e) when (e.Status == 404) { return null; }
        catch (Exception e) when (e is StaffApiException or HttpRequestException or IOException or JsonException) { return null; }
    }

    /// <summary>
    /// The address of the number's last delivery at the location: the street from the order, the details (flat,
    /// entrance) from its guest data; null when there was none or it cannot be read now.
    /// </summary>
    public async Task<(string Street, string? Details)?> LastDeliveryAsync(string locationId, string phone, CancellationToken ct)
    {
        try
        {
            var o = await _api.GetAsync($"guests/last-delivery?locationId={Esc(locationId)}&phone={Esc(phone)}", ct).ConfigureAwait(false);
            if (Str(o?["orderId"]) is not { } orderId) return null;
            var folder = Str(o?["folder"]) ?? locationId;
            var file = await _details(folder, orderId, ct).ConfigureAwait(false);
            if (file.Delivery?.Address is not { Length: > 0 } street) return null;
            var pii = await _pii(folder, orderId, ct).ConfigureAwait(false);
            return (street, Str(pii?["addressDetails"]) ?? Str(pii?["address2"]));
        }
        catch (Exception e) when (e is StaffApiException or HttpRequestException or IOException or JsonException or FileNotFoundException)
        {
            return null;
        }
    }

    /// <summary>Reports that the call ended in the order.</summary>
    public Task OutcomeAsync(string owner, string locationId, string callId, string orderId, CancellationToken ct) =>
        _api.PostAsync("calls/outcome", new JsonObject
        {
            ["ownerId"] = owner, ["locationId"] = locationId, ["callId"] = callId, ["orderId"] = orderId,
        }, ct);

    private static string Esc(string s) => Uri.EscapeDataString(s);

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;

    private static DateTimeOffset? Time(JsonNode? n) =>
        n is JsonValue v && v.TryGetValue(out string? s) && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t
        : n is JsonValue ms && ms.TryGetValue(out double d) ? DateTimeOffset.FromUnixTimeMilliseconds((long)d) : null;
}
