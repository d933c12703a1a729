using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money.FreePrice;
using DravaTra.Money.NetworkReturn;
using DravaTra.Money.PayLink;
using DravaTra.Money.PaymentAdjust;
using Garvora.Orders.Pay;
using Garvora.UI.Localization;

namespace DravaTra.Host;

/// <summary>A void or return reason a location set up: its code and its name per language.</summary>
public sealed record TakingReason(string Code, IReadOnlyDictionary<string, string> Names)
{
    /// <summary>The name in the language, else English, else any, else the code.</summary>
    public string NameIn(string? locale) =>
        Names.GetValueOrDefault(GarvoraLanguage.Key(locale)) ?? Names.GetValueOrDefault("en") ?? Names.Values.FirstOrDefault() ?? Code;
}

/// <summary>A location's loyalty program as the register applies it: on or off, and the days a receipt can still be claimed.</summary>
public sealed record TakingLoyaltySettings(bool Enabled, int Days)
{
    public const int DefaultDays = 7;

    public static TakingLoyaltySettings Off { get; } = new(false, DefaultDays);
}

/// <summary>
/// The location's taking and checkout settings, read from its profile file in the data bucket
/// (<see cref="KeyOf"/>) and kept per location: the void policy and reasons, the pay options, fiscal-first, the blind
/// shift close and cash count, free prices, network returns, pay links, payment changes, store credit and loyalty. Until a
/// location is loaded (<see cref="WarmAsync"/>) every accessor gives the defaults; a failed load keeps the last copy.
/// </summary>
public sealed class TakingLocationSettings(
    Func<CancellationToken, Task<string>> ownerId,
    Func<string, CancellationToken, Task<string>> readText,
    Action<Exception>? onError,
    TimeSpan? freshFor)
{
    private readonly ConcurrentDictionary<string, (JsonObject Root, DateTimeOffset At)> _loaded = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, Task> _loading = new(StringComparer.Ordinal);
    private readonly TimeSpan _fresh = freshFor ?? TimeSpan.FromMinutes(5);

    /// <summary>The storage key of a location's profile (the data bucket).</summary>
    public static string KeyOf(string ownerId, string locationId) => $"users/{ownerId}/locations/{locationId}/profile.location.json";

    /// <summary>Whether the location's settings are on hand.</summary>
    public bool IsLoaded(string? locationId) => locationId is { Length: > 0 } && _loaded.ContainsKey(locationId);

    /// <summary>Loads the location's settings unless a fresh copy is on hand; concurrent calls share one read. Errors are reported, not thrown.</summary>
    public Task WarmAsync(string locationId, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(locationId)) return Task.CompletedTask;
        if (_loaded.TryGetValue(locationId, out var have) && DateTimeOffset.UtcNow - have.At < _fresh) return Task.CompletedTask;
        return _loading.GetOrAdd(locationId, id => LoadAsync(id, ct));
    }

    private async Task LoadAsync(string locationId, CancellationToken ct)
    {
        try
        {
            var owner = await ownerId(ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(owner)) return;
            var text = await readText(KeyOf(owner, locationId), ct).ConfigureAwait(false);
            var root = (string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text)) as JsonObject ?? [];
            _loaded[locationId] = (root, DateTimeOffset.UtcNow);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception e) { onError?.Invoke(e); }
        finally { _loading.TryRemove(locationId, out _); }
    }

    private JsonObject? Root(string? locationId) =>
        locationId is { Length: > 0 } && _loaded.TryGetValue(locationId, out var e) ? e.Root : null;

    private JsonNode? Section(string? locationId, string name) => Root(locationId)?[name];

    private static bool? Bool(JsonNode? n) => DravaTra.Catalog.ViewJson.Bool(n);

    private static double? Num(JsonNode? n) => n is JsonValue v && (v.TryGetValue<double>(out var d) ||
        v.TryGetValue<string>(out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) ? d : null;

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Trim().Length > 0 ? s.Trim() : null;

    /// <summary>The age check (<c>ageCheck</c>: <c>on</c>, <c>minAge</c>, <c>categories</c>, <c>items</c>); off when the profile has none.</summary>
    public AgeCheckSettings AgeCheckOf(string? locationId) => Section(locationId, "ageCheck") is JsonObject a
        ? new AgeCheckSettings(Bool(a["on"]) ?? false, (int)Math.Clamp(Num(a["minAge"]) ?? 18, 1, 99), Strings(a["categories"]), Strings(a["items"]))
        : AgeCheckSettings.Off;

    /// <summary>The state alcohol register (<c>egais</c>: <c>on</c>, <c>minAge</c>); off when the profile has none.</summary>
    public EgaisSettings EgaisOf(string? locationId) => Section(locationId, "egais") is JsonObject e
        ? new EgaisSettings(Bool(e["on"]) ?? false, (int)Math.Clamp(Num(e["minAge"]) ?? 18, 1, 99))
        : EgaisSettings.Off;

    private static IReadOnlyList<string> Strings(JsonNode? n) => n is JsonArray a ? [.. a.Select(Str).OfType<string>()] : [];

    /// <summary>The void policy (<c>voidPolicy</c>): reason required, waste or return, manager approval.</summary>
    public VoidPolicy PolicyOf(string? locationId) => Section(locationId, "voidPolicy") is JsonObject p
        ? new VoidPolicy(Bool(p["requireReason"]) ?? false, Bool(p["wasteChoice"]) ?? false, Bool(p["needsApproval"]) ?? false)
        : VoidPolicy.None;

    /// <summary>The location's void and return reasons (<c>reasons</c>): plain names, or codes with names per language.</summary>
    public IReadOnlyList<TakingReason> ReasonsOf(string? locationId)
    {
        if (Section(locationId, "reasons") is not JsonArray arr) return [];
        var list = new List<TakingReason>();
        foreach (var n in arr)
        {
            if (Str(n) is { } plain) list.Add(new TakingReason(plain, new Dictionary<string, string> { ["en"] = plain }));
            else if (n is JsonObject o && Str(o["code"]) is { } code)
            {
                var names = (o["names"] as JsonObject)?.Where(kv => Str(kv.Value) is not null)
                    .ToDictionary(kv => kv.Key, kv => Str(kv.Value)!, StringComparer.Ordinal) ?? new Dictionary<string, string>();
                if (Str(o["name"]) is { } name) names.TryAdd("en", name);
                list.Add(new TakingReason(code, names));
            }
        }
        return list;
    }

    /// <summary>The pay options (<c>payOptions</c>): tender shortcuts, foreign cash, the donation fund and cash rounding.</summary>
    public PayOptionsSettings PayOptionsOf(string? locationId)
    {
        if (Section(locationId, "payOptions") is not JsonObject p) return PayOptionsSettings.None;
        var tenders = (p["tenders"] as JsonArray ?? []).OfType<JsonObject>()
            .Where(t => Str(t["id"]) is not null && Str(t["name"]) is not null && Bool(t["enabled"]) != false)
            .Select(t => new PayTender(Str(t["id"])!, Str(t["name"])!, Str(t["icon"]), Str(t["method"]) ?? "other")).ToList();
        var fx = (p["currencies"] as JsonArray ?? []).OfType<JsonObject>()
            .Where(c => Str(c["code"]) is not null && Num(c["rate"]) is > 0)
            .Select(c => new ForeignCashCurrency(Str(c["code"])!.ToUpperInvariant(), Num(c["rate"])!.Value, Str(c["rateDate"]))).ToList();
        var d = p["donation"] as JsonObject;
        var donation = d is not null && Bool(d["enabled"]) == true
            ? new DonationFund(true, Str(d["fundName"]) ?? "", Num(d["roundTo"]) is { } step and > 0 ? step : 1) : DonationFund.Off;
        var r = p["rounding"] as JsonObject;
        CashRoundingRule? rounding = r is not null && Num(r["step"]) is { } s and > 0 ? new CashRoundingRule(s, Bool(r["downOnly"]) ?? false) : null;
        return new PayOptionsSettings { Tenders = tenders, Currencies = fx, Donation = donation, Rounding = rounding };
    }

    /// <summary>Fiscal-first (the fiscal receipt before the payment) applies: it is on for the location and the location is in Russia.</summary>
    public bool FiscalFirstActive(string? locationId, string? country) =>
        string.Equals(country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase) && (Bool(Section(locationId, "fiscalFirst")) ?? false);

    /// <summary>The shift closes blind: the cashier counts before seeing the expected cash (<c>blindShiftClose</c>).</summary>
    public bool BlindShiftCloseOf(string? locationId) => Bool(Section(locationId, "blindShiftClose")) ?? false;

    /// <summary>Cash is counted by denomination at shift open and close (<c>cashDenominationCount</c>).</summary>
    public bool CashDenominationCountOf(string? locationId) => Bool(Section(locationId, "cashDenominationCount")) ?? false;

    /// <summary>The accepted difference of a cash count (<c>countTolerance</c>, money); null when unset.</summary>
    public double? CountToleranceOf(string? locationId) =>
        Num(Section(locationId, "countTolerance")) is { } t ? Math.Max(0, t) : null;

    /// <summary>Open amounts and price changes (<c>freePrice</c>).</summary>
    public PosFreePriceSettings FreePriceOf(string? locationId)
    {
        if (Section(locationId, "freePrice") is not JsonObject f) return new PosFreePriceSettings();
        return new PosFreePriceSettings
        {
            OpenAmount = Bool(f["openAmount"]) ?? false, PriceOverride = Bool(f["priceOverride"]) ?? false, PinAlways = Bool(f["pinAlways"]) ?? false,
            MaxAmount = Num(f["maxAmount"]) is { } m and > 0 ? m : null, OpenAmountName = Str(f["openAmountName"]),
            Reasons = [.. (f["reasons"] as JsonArray ?? []).Select(Str).OfType<string>()], TaxProfile = Str(f["taxProfile"]),
        };
    }

    /// <summary>Returns of receipts sold at another location of the network (<c>networkReturns</c>).</summary>
    public NetworkReturnPolicy NetworkReturnsOf(string? locationId) => Section(locationId, "networkReturns") is JsonObject n
        ? new NetworkReturnPolicy(Bool(n["enabled"]) ?? false, Str(n["seller"]) == NetworkReturnPolicy.SellerHere ? NetworkReturnPolicy.SellerHere : NetworkReturnPolicy.SellerOrigin)
        : NetworkReturnPolicy.Off;

    /// <summary>Payment links sent to the guest (<c>payLink</c>).</summary>
    public PayLinkSettings PayLinkOf(string? locationId) => Section(locationId, "payLink") is JsonObject p
        ? new PayLinkSettings(Bool(p["enabled"]) ?? false, (p["countries"] as JsonArray)?.Select(Str).OfType<string>().ToList())
        : new PayLinkSettings(false);

    /// <summary>A copy of the location's whole profile as stored; null until it is loaded.</summary>
    public JsonObject? ProfileOf(string? locationId) => Root(locationId)?.DeepClone() as JsonObject;

    /// <summary>The payment-change section as stored (<c>paymentAdjust</c>).</summary>
    public JsonNode? PaymentAdjustRawOf(string? locationId) => Section(locationId, "paymentAdjust")?.DeepClone();

    /// <summary>The payment-change settings, normalised.</summary>
    public PosPaymentAdjustSettings PaymentAdjustOf(string? locationId) => PosPaymentAdjust.Normalize(Section(locationId, "paymentAdjust"));

    /// <summary>The loyalty program (<c>loyalty</c>): whether receipts earn, and for how many days after the sale a guest may still claim one.</summary>
    public TakingLoyaltySettings LoyaltyOf(string? locationId) => Section(locationId, "loyalty") is JsonObject l
        ? new TakingLoyaltySettings(Bool(l["enabled"]) ?? false, (int)Math.Clamp(Num(l["claimDays"] ?? l["days"]) ?? TakingLoyaltySettings.DefaultDays, 0, 365))
        : TakingLoyaltySettings.Off;

    /// <summary>Refunds may go to the guest's store credit (<c>storeCreditRefund</c>).</summary>
    public bool StoreCreditRefundOf(string? locationId) => Bool(Section(locationId, "storeCreditRefund")) ?? false;
}
