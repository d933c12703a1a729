using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Storage;

namespace Garvora.Auth.Storage;

/// <summary>
/// The orders of the account: the orders list (aggregate) through the live list, and each order's
/// file (<c>{folder}/{orderId}.json</c> in the data bucket). An order file is read through
/// <see cref="DocReader"/> when one is set (the LAN peers first, the cloud after) and kept in memory,
/// so <see cref="PeekOrderDetails"/> and <see cref="PeekOrderCanon"/> answer without the network.
/// </summary>
public sealed class OrdersRepository(
    IS3Storing storage,
    SessionManager sessions,
    Func<CancellationToken, Task<string>> fetchAggregate,
    Func<CancellationToken, Task<(string Text, long AgeMs)?>> peekAggregate)
{
    private readonly ConcurrentDictionary<string, string> _docs = new(StringComparer.Ordinal);

    /// <summary>Reads an order document (order id, cloud read, ct): set by the LAN, which serves it from a peer before the cloud.</summary>
    public Func<string, Func<CancellationToken, Task<string>>, CancellationToken, Task<string>>? DocReader { get; set; }

    /// <summary>The owner account whose orders these are, from the kept sign-in token (no network); null when nobody is known.</summary>
    public string? OwnerId =>
        Garvora.Core.Session.SessionClaims.OwnerId(sessions.LastKnownIdToken) ?? Garvora.Core.Net.Jwt.Claim(sessions.LastKnownIdToken, "sub");

    /// <summary>The orders list's JSON text, fresh.</summary>
    public Task<string> FetchAggregateTextAsync(CancellationToken ct = default) => fetchAggregate(ct);

    /// <summary>The last orders list kept, with its age; null when none is kept.</summary>
    public Task<(string Text, long AgeMs)?> PeekAggregateTextAsync(CancellationToken ct = default) => peekAggregate(ct);

    public async Task<OrderFile> FetchOrderDetailsAsync(string folder, string orderId, CancellationToken ct = default)
    {
        var text = await FetchTextAsync(folder, orderId, ct).ConfigureAwait(false);
        return GarvoraJson.Deserialize<OrderFile>(text) ?? throw new InvalidDataException("order " + orderId + ": empty file");
    }

    /// <summary>The order's file read fresh as raw JSON (the kitchen paper reads fields the model does not carry).</summary>
    public async Task<JsonObject?> FetchOrderCanonAsync(string folder, string orderId, CancellationToken ct = default) =>
        JsonNode.Parse(await FetchTextAsync(folder, orderId, ct).ConfigureAwait(false)) as JsonObject;

    private async Task<string> FetchTextAsync(string folder, string orderId, CancellationToken ct)
    {
        var key = KeyOf(folder, orderId);
        Func<CancellationToken, Task<string>> cloud = c => storage.DownloadTextAsync(sessions.Brand.DataBucket, key, c);
        var text = DocReader is { } lan ? await lan(orderId, cloud, ct).ConfigureAwait(false) : await cloud(ct).ConfigureAwait(false);
        _docs[key] = text;
        return text;
    }

    /// <summary>The order's file as last read here or kept in the local copy; null when neither has it.</summary>
    public OrderFile? PeekOrderDetails(string folder, string orderId) =>
        PeekText(folder, orderId) is { } text ? GarvoraJson.Deserialize<OrderFile>(text) : null;

    /// <summary>The same file as raw JSON (the kitchen paper reads fields the model does not carry).</summary>
    public JsonObject? PeekOrderCanon(string folder, string orderId) =>
        PeekText(folder, orderId) is { } text ? JsonNode.Parse(text) as JsonObject : null;

    private string? PeekText(string folder, string orderId)
    {
        var key = KeyOf(folder, orderId);
        return _docs.TryGetValue(key, out var text) ? text : storage.CachedCopy(sessions.Brand.DataBucket, key)?.Body;
    }

    private static string KeyOf(string folder, string orderId) => folder.TrimEnd('/') + "/" + orderId + ".json";
}
