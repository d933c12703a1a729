using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using Garvora.Core.Storage;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using Garvora.Sync;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>When set, palette picks are checked against no codes (the register works without a coupon provider).</summary>
    public static bool IgnoreCoupons { get; set; }

    private readonly ConcurrentDictionary<string, PosTicketCoupon.CodeSet> _couponSets = new(StringComparer.Ordinal);
    private string? _couponLocation;

    /// <summary>The data-bucket file behind a coupon cache key: <c>users/{owner}/coupon-codes/{location}.json</c>, <c>{provider, dbId, codes: [..]}</c>.</summary>
    public static string CouponFileKey(string ownerId, string cacheKey) => $"users/{ownerId}/{cacheKey}.json";

    /// <summary>
    /// Makes sure the coupon codes under <paramref name="key"/> are loaded: the set already held when it comes from
    /// database <paramref name="raceDbId"/>, else the location's coupon file read now (the cloud first, the local copy when
    /// the cloud is away), else the set the register kept. Null when the provider is none, the file names another one or
    /// no codes can be read. A set of the ticket's location goes on the palette and its database on the ticket.
    /// </summary>
    public async Task<PosTicketCoupon.CodeSet?> EnsureCouponCodesAsync(string? provider, string key, string? raceDbId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(provider)) return null;
        if (raceDbId is not null && _couponSets.TryGetValue(key, out var held) && held.Provider == provider && held.DbId == raceDbId) return held;
        var (answered, node) = await ReadCouponFileAsync(key, ct).ConfigureAwait(false);
        var set = CouponSetOf(answered ? node : Kept(key)?.Value, provider);
        if (set is null || set.Provider != provider) _couponSets.TryRemove(key, out _);
        else _couponSets[key] = set;
        if (Taking.Value.TargetOrder is { } order && PosCouponCode.KeyFor(order.LocationId) == key)
        {
            PosCouponPalette.Show(set?.Provider == provider ? set.Codes : null);
            Update(t => t.TargetOrder?.LocationId == order.LocationId ? t with { DatabaseId = set?.DbId } : t);
        }
        return set?.Provider == provider ? set : null;
    }

    /// <summary>Reads the coupon file: (true, its JSON) when the cloud or the storage's copy answered, (true, null) when there is none; (false, null) when it could not be read.</summary>
    private async Task<(bool Answered, JsonNode? Node)> ReadCouponFileAsync(string key, CancellationToken ct)
    {
        if (_services.Storage is not { } storage || _services.DataBucket?.Invoke() is not { Length: > 0 } bucket || _services.OwnerId is not { } owner) return (false, null);
        try
        {
            var read = await CanonRead.ReadAsync(storage, bucket, CouponFileKey(await owner(ct).ConfigureAwait(false), key), TimeSpan.FromSeconds(10), ct)
                .ConfigureAwait(false);
            if (read.State == CopyState.MissingBlob) return (true, null);
            if (read.Text is null) return (false, null);
            var node = JsonNode.Parse(read.Text);
            Keep(key, node);
            return (true, node);
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            if (e is not JsonException) Report(e, "coupon codes");
            return (false, null);
        }
    }

    private static PosTicketCoupon.CodeSet? CouponSetOf(JsonNode? n, string provider) => n is JsonObject o
        ? new(Str(o["provider"]) ?? provider, Str(o["dbId"]), [.. (o["codes"] as JsonArray ?? []).Select(Str).OfType<string>()])
        : null;

    /// <summary>When the ticket moves to another location, its palette is cleared and that location's codes are loaded.</summary>
    private void OnTakingForCoupons(TakingUi t)
    {
        var loc = t.TargetOrder?.LocationId;
        if (loc == Interlocked.Exchange(ref _couponLocation, loc)) return;
        PosCouponPalette.Show(null);
        if (loc is not null && !IgnoreCoupons) _ = Task.Run(() => EnsureCouponCodesAsync(t.Location?.Provider, PosCouponCode.KeyFor(loc), null, _life.Token));
    }
}
