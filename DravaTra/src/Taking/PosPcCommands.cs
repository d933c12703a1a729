using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Print.Bridge;

namespace DravaTra.Taking;

/// <summary>
/// The register's own commands and header chips: which chips show, the customer's credit chip, dine-in/to-go, the
/// no-sale drawer opening, the price check, and the lock screen's owner.
/// </summary>
public static class PosPcCommands
{
    /// <summary>What the header chips depend on besides the view.</summary>
    public sealed record ChipFacts(bool HallAdmin, bool HasCustomer, bool HasSchedule, bool Delivery);

    /// <summary>How a no-sale drawer kick ended.</summary>
    public enum DrawerKick { Opened, Failed, NoBridge, DesignMode }

    public enum CreditChipKind { Loading, Stale, Zero, Credit, Owed }

    /// <summary>The customer's balance as the chip shows it: its kind and the amount (positive).</summary>
    public sealed record CreditChip(CreditChipKind Kind, double Amount);

    /// <summary>The price check's matches and whether there were more than shown.</summary>
    public sealed record PriceHits(IReadOnlyList<CdnMenuItem> Items, bool More);

    private static bool? Flag(PosViewSettings view, string id)
    {
        if (string.IsNullOrWhiteSpace(view.AppearanceJson)) return null;
        try { return JsonNode.Parse(view.AppearanceJson)?["pcCommands"]?[id] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>Whether the site shows a register command or block (<c>pcCommands.{id}</c> in the appearance); the default when unset.</summary>
    public static bool Shown(PosViewSettings view, string id, bool byDefault) => Flag(view, id) ?? byDefault;

    /// <summary>The header chips in order, each where the site shows it and the ticket has what it needs.</summary>
    public static IReadOnlyList<string> Chips(PosViewSettings view, ChipFacts f)
    {
        var chips = new List<string>();
        void Add(string id, bool needs, bool byDefault) { if (needs && Shown(view, id, byDefault)) chips.Add(id); }
        Add("serviceMode", !f.Delivery, false);
        Add("customerContext", f.HasCustomer, true);
        Add("creditAvailable", f.HasCustomer, true);
        Add("birthdayOffer", f.HasCustomer, true);
        Add("scheduleChip", f.HasSchedule, true);
        Add("hallPanel", f.HallAdmin, true);
        Add("shiftChip", true, false);
        return chips;
    }

    /// <summary>Line notes where the screen offers them and the site did not turn them off.</summary>
    public static bool LineNotesOn(PosViewSettings view, bool option) => option && Shown(view, "lineNotes", true);

    /// <summary>An ISO time as "HH:mm" in the zone; null when missing or unreadable.</summary>
    public static string? ClockTime(string? iso, TimeZoneInfo zone) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t)
            ? TimeZoneInfo.ConvertTime(t, zone).ToString("HH:mm", CultureInfo.InvariantCulture) : null;

    /// <summary>The credit chip: stale after a failed read, loading without a value, else by the balance's sign.</summary>
    public static CreditChip CreditChipOf(bool failed, CustomerCredit? value) => failed ? new(CreditChipKind.Stale, 0)
        : value is null ? new(CreditChipKind.Loading, 0)
        : value.Balance > 0.004 ? new(CreditChipKind.Credit, value.Balance)
        : value.Balance < -0.004 ? new(CreditChipKind.Owed, -value.Balance) : new(CreditChipKind.Zero, 0);

    /// <summary>The chip's line and tooltip.</summary>
    public static (string Line, string Tip) CreditChipText(CreditChip chip, PosPcCommandTexts t, Func<double, string> money) => chip.Kind switch
    {
        CreditChipKind.Credit => (PosPcCommandTexts.Fill(t.CreditHas, "amount", money(chip.Amount)), t.CreditHasTip),
        CreditChipKind.Owed => (PosPcCommandTexts.Fill(t.CreditOwed, "amount", money(chip.Amount)), t.CreditOwedTip),
        CreditChipKind.Zero => (t.CreditZero, t.CreditZeroTip),
        CreditChipKind.Stale => (t.CreditStale, t.CreditStaleTip),
        _ => (t.CreditLoading, t.CreditLoading),
    };

    /// <summary>The order type the dine-in/to-go toggle switches to; null where it does not apply (delivery, own types).</summary>
    public static string? DineInNext(string? orderType) => (orderType ?? "").Trim().ToLowerInvariant().Replace('_', '-') switch
    {
        "" or "dine-in" or "dinein" => "pickup",
        "pickup" or "takeaway" or "takeout" or "to-go" => "dine-in",
        _ => null,
    };

    /// <summary>The reason of a no-sale opening: its label, with the comment when one is typed.</summary>
    public static string DrawerDetail(string reasonKey, string reasonLabel, string? comment) =>
        string.IsNullOrWhiteSpace(comment) ? reasonLabel : reasonLabel + " · " + comment.Trim();

    /// <summary>The bridge's answer to a drawer kick.</summary>
    public static DrawerKick? DrawerFrom(BridgeHttpReply? reply) => reply switch
    {
        BridgeHttpReply.Answered { Status: >= 200 and < 300 } => DrawerKick.Opened,
        BridgeHttpReply.NotDelivered => DrawerKick.NoBridge,
        null => null,
        _ => DrawerKick.Failed,
    };

    /// <summary>The risk journal's detail of a no-sale opening; only an opened drawer is recorded.</summary>
    public static string? DrawerJournalDetail(DrawerKick? kick, string detail) => kick == DrawerKick.Opened ? detail : null;

    /// <summary>Who locked the screen: the PIN operator, else the signed-in person.</summary>
    public static string LockOwner(string? operatorName, string? meName) =>
        !string.IsNullOrWhiteSpace(operatorName) ? operatorName.Trim() : (meName ?? "").Trim();

    /// <summary>"Locked by Ann" on the lock screen; null when nobody is recorded.</summary>
    public static string? LockedByLine(PosPcCommandTexts t, string? lockedBy) =>
        string.IsNullOrWhiteSpace(lockedBy) ? null : PosPcCommandTexts.Fill(t.LockedBy, "who", lockedBy.Trim());

    /// <summary>The menu items whose name or code contains the query, each once, the first <paramref name="limit"/> of them.</summary>
    public static PriceHits PriceLookup(IReadOnlyList<CdnCategory> categories, string query, int limit)
    {
        var q = query.Trim();
        var hits = categories.SelectMany(c => c.Items).Where(i => i.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                || i.PosCode is { } code && code.Equals(q, StringComparison.OrdinalIgnoreCase))
            .DistinctBy(i => i.Id).Take(limit + 1).ToList();
        return new PriceHits([.. hits.Take(limit)], hits.Count > limit);
    }
}
