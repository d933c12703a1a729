using DravaTra.Service.Appointments;

namespace Garvora.Orders.Taking;

/// <summary>
/// One pick from the coupon palette: the location's coupon provider (null: none, or coupons are ignored), the cache key
/// of its codes, the coupon database the palette was shown from (<see cref="DbId"/>) and the one loaded beside it to
/// catch a change (<see cref="Fallback"/>; null: the newest).
/// </summary>
public sealed record PosTicketCoupon(string? Provider, string Key, string? DbId, string? Fallback)
{
    /// <summary>A location's coupon codes as one database of its provider issued them.</summary>
    public sealed record CodeSet(string Provider, string? DbId, IReadOnlyList<string> Codes);

    /// <summary>The set a pick is checked against; <see cref="RaceProblem"/>: the codes changed since the palette was shown.</summary>
    public sealed record FindOutcome(CodeSet? Choice, bool RaceProblem);

    /// <summary>What a pick loads: no provider when coupons are ignored; the second load is never pinned (the newest codes).</summary>
    public static PosTicketCoupon FinderLoad(string? provider, string? dbId, string key, bool ignoreCoupons) =>
        new(ignoreCoupons || string.IsNullOrWhiteSpace(provider) ? null : provider.Trim(), key, dbId, null);

    /// <summary>
    /// The newest set (else the pinned one) of the load's provider. A race when the two loads came from different
    /// databases, or the chosen set is not the database the palette was shown from.
    /// </summary>
    public static FindOutcome FinderChoice(PosTicketCoupon load, CodeSet? pinned, CodeSet? newest)
    {
        var choice = newest ?? pinned;
        if (load.Provider is null || choice is null || choice.Provider != load.Provider) return new(null, false);
        bool changed = (pinned is not null && newest is not null && pinned.DbId != newest.DbId) || (load.DbId is not null && choice.DbId != load.DbId);
        return new(choice, changed);
    }

    /// <summary>The refusal's code for a picked code ("format", "unavailable": no codes, "invalid": not in the set); null when it is in the set.</summary>
    public static string? ChoiceWrongCode(CodeSet? choice, string picked) =>
        PosCoupon.Normalize(picked) is not { } code ? "format"
        : choice is null ? "unavailable"
        : choice.Codes.Any(c => PosCoupon.Normalize(c) == code) ? null
        : "invalid";
}
