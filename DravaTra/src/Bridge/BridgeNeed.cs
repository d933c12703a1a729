namespace DravaTra.Bridge;

/// <summary>What the bridge offer is decided on: the trigger, the bridges this register reaches, the location and the account's bridges (null: not looked up).</summary>
public sealed record BridgeNeedInput(
    BridgeNeedTrigger Trigger,
    bool Local,
    bool Paired,
    string? LocationId,
    string? Country,
    IReadOnlyList<BridgeAccountEntry>? AccountBridges,
    string DeviceName,
    bool Snoozed,
    bool ShownThisRun);

/// <summary>Whether to offer installing a bridge on this computer, and why.</summary>
public static class BridgeNeed
{
    /// <remarks>
    /// A bridge answering here needs nothing. Asked by the person, the offer always shows; otherwise
    /// at most once a run and never while snoozed. A missing printer is served by another bridge of
    /// the location (paired over the LAN or registered on the account), so no offer; a missing fiscal
    /// printer asks for one here, a network one when the location already has a bridge elsewhere.
    /// At start, the offer shows only when this computer had a bridge on the account that no longer answers.
    /// </remarks>
    public static BridgeOfferReason Decide(BridgeNeedInput i)
    {
        if (i.Local) return BridgeOfferReason.None;
        if (i.Trigger is BridgeNeedTrigger.UserAsked or BridgeNeedTrigger.PairVisit) return BridgeOfferReason.BridgeOnUi;
        if (i.ShownThisRun || i.Snoozed) return BridgeOfferReason.None;
        var atLocation = (i.AccountBridges ?? [])
            .Where(b => b.LocationId is null || i.LocationId is null || b.LocationId == i.LocationId).ToList();
        var mine = atLocation.Any(b => SameComputer(b.DeviceName, i.DeviceName));
        var elsewhere = i.Paired || atLocation.Any(b => b.Online && !SameComputer(b.DeviceName, i.DeviceName));
        return i.Trigger switch
        {
            BridgeNeedTrigger.FiscalMissing => elsewhere ? BridgeOfferReason.FiscalNetwork : BridgeOfferReason.FiscalSerial,
            BridgeNeedTrigger.PrintMissing => elsewhere ? BridgeOfferReason.None : BridgeOfferReason.Print,
            BridgeNeedTrigger.Startup => mine ? BridgeOfferReason.Print : BridgeOfferReason.None,
            _ => BridgeOfferReason.None,
        };
    }

    /// <summary>The account names a bridge by its computer, sometimes with the app's prefix ("DravaTra · PC-1").</summary>
    private static bool SameComputer(string? registered, string machine) =>
        registered is { Length: > 0 } r && machine.Length > 0
        && (string.Equals(r, machine, StringComparison.OrdinalIgnoreCase)
            || r.EndsWith(" " + machine, StringComparison.OrdinalIgnoreCase));
}
