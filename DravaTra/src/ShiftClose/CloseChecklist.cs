using System.Text.Json.Nodes;

namespace DravaTra.ShiftClose;

/// <summary>What is still pending before a shift closes.</summary>
public enum CloseChecklistKind { OpenBills, Unsent, SyncWaiting, SyncFailed, Fiscal, Holds }

/// <summary>The counts the checklist is built from: open bills, kitchen items not sent, operations waiting and refused in the sync queue, fiscal receipts to settle, and card holds still open.</summary>
public sealed record CloseChecklistInput(int OpenBills, int Unsent, int SyncWaiting, int SyncFailed, int Fiscal, int Holds);

/// <summary>One pending item of the checklist and how many there are.</summary>
public sealed record CloseChecklistItem(CloseChecklistKind Kind, int Count);

/// <summary>The shift close checklist: what is left to do, the big-difference question and the fiscal shift state.</summary>
public static class CloseChecklist
{
    /// <summary>The pending items, in the order they are best dealt with; none when nothing is pending.</summary>
    public static IReadOnlyList<CloseChecklistItem> Items(CloseChecklistInput i) =>
        new CloseChecklistItem[]
        {
            new(CloseChecklistKind.OpenBills, i.OpenBills), new(CloseChecklistKind.Unsent, i.Unsent),
            new(CloseChecklistKind.Fiscal, i.Fiscal), new(CloseChecklistKind.Holds, i.Holds),
            new(CloseChecklistKind.SyncFailed, i.SyncFailed), new(CloseChecklistKind.SyncWaiting, i.SyncWaiting),
        }.Where(x => x.Count > 0).ToList();

    public static string Label(CloseChecklistItem item, CloseChecklistTexts t) =>
        CloseChecklistTexts.Fill(item.Kind switch
        {
            CloseChecklistKind.OpenBills => t.OpenBills,
            CloseChecklistKind.Unsent => t.Unsent,
            CloseChecklistKind.SyncWaiting => t.SyncWaiting,
            CloseChecklistKind.SyncFailed => t.SyncFailed,
            CloseChecklistKind.Fiscal => t.Fiscal,
            _ => t.Holds,
        }, ("n", item.Count.ToString(System.Globalization.CultureInfo.CurrentCulture)));

    /// <summary>The kind as automation ids spell it.</summary>
    public static string Wire(CloseChecklistKind kind) => kind switch
    {
        CloseChecklistKind.OpenBills => "open-bills",
        CloseChecklistKind.Unsent => "unsent",
        CloseChecklistKind.SyncWaiting => "sync-waiting",
        CloseChecklistKind.SyncFailed => "sync-failed",
        CloseChecklistKind.Fiscal => "fiscal",
        _ => "holds",
    };

    /// <summary>A bill's button label: its number, else the first six characters of its id.</summary>
    public static string BillLabel(string orderId, string? number) =>
        !string.IsNullOrEmpty(number) ? number : orderId[..Math.Min(6, orderId.Length)];

    /// <summary>
    /// Whether closing asks to confirm the difference: the count differs from the expected cash by
    /// more than the tolerance (none set: any difference). Never on a blind close, where the
    /// cashier must not learn the expected sum.
    /// </summary>
    public static bool ConfirmDiff(double counted, double expected, double? tolerance, bool blind) =>
        !blind && Math.Abs((decimal)counted - (decimal)expected) > (decimal)(tolerance ?? 0) + 0.004m;

    /// <summary>Whether the fiscal register's status says its shift is open (an expired 24-hour shift counts as open).</summary>
    public static bool KktShiftOpen(JsonNode? status)
    {
        var node = status?["shift"] is JsonObject s ? s : status;
        if (node?["open"] is JsonValue o && o.TryGetValue<bool>(out var open)) return open;
        if (status?["shiftOpen"] is JsonValue so && so.TryGetValue<bool>(out var shiftOpen)) return shiftOpen;
        var state = (node?["state"] ?? status?["shiftState"]) is JsonValue v && v.TryGetValue<string>(out var t) ? t : null;
        return state?.ToLowerInvariant() is "open" or "opened" or "expired";
    }
}
