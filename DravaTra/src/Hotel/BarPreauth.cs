using System.Globalization;
using System.Text.Json;
using DravaTra.Card;

namespace DravaTra.Hotel;

/// <summary>
/// Card holds (pre-authorisation) on a bar or hotel bill. A hold is journaled (one document per location) before
/// the terminal is asked and leaves the journal only once the folio has saved it, so a hold interrupted by a crash
/// or a lost answer is looked up on the terminal and resumed, never placed a second time.
/// </summary>
public static class BarPreauth
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly HashSet<string> Tabs = new(StringComparer.OrdinalIgnoreCase) { "bar", "pub", "nightclub", "restaurant", "cafe", "lounge" };

    /// <summary>A hold older than this is flagged: card holds expire at the bank after some days.</summary>
    public static readonly TimeSpan StaleAfter = TimeSpan.FromHours(24);

    /// <summary>Businesses that keep folios (hotels and bars with tabs).</summary>
    public static bool HasFolios(string? businessType) => RoomCharge.IsHotel(businessType) || businessType is not null && Tabs.Contains(businessType.Trim());

    /// <summary>Why the hold command is off: no folio on the ticket, or no terminal; null when it is on.</summary>
    public static string? OffReason(BarPreauthTexts t, bool hasFolio, bool hasTerminal) =>
        !hasFolio ? t.NoFolio : !hasTerminal ? t.NoTerminal : null;

    /// <summary>The folio's live hold on a terminal (the latest one still held); null when none.</summary>
    public static PosFolioHold? ActiveTerminalHold(PosFolio? folio) =>
        folio?.HoldList.Where(h => h.Status == "held" && !string.IsNullOrEmpty(h.TransactionId))
            .OrderByDescending(h => h.At, StringComparer.Ordinal).FirstOrDefault();

    public static string IsoNow(DateTimeOffset now) => now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    public static string NewHoldOpId(string folioId) => $"hold-{folioId}-{Guid.CreateVersion7():N}";

    /// <summary>A typed amount in minor units; 0 when empty, not a number or not positive.</summary>
    public static long HoldAmountMinor(string? text) =>
        decimal.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) && v > 0
            ? (long)Math.Round(v * 100, MidpointRounding.AwayFromZero) : 0;

    /// <summary>The card as the hold shows it: <c>Visa •• 1234</c>, else the terminal's maker, else "card".</summary>
    public static string CardLabel(PosFolioHold hold)
    {
        var digits = new string((hold.CardMask ?? "").Where(char.IsAsciiDigit).ToArray());
        var tail = digits.Length >= 4 ? "•• " + digits[^4..] : null;
        var parts = new[] { hold.Brand, tail }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        return parts.Count > 0 ? string.Join(" ", parts) : hold.Vendor ?? "card";
    }

    public static double HoldAgeHours(PosFolioHold hold, DateTimeOffset now) =>
        DateTimeOffset.TryParse(hold.At, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? Math.Max(0, (now - at).TotalHours) : 0;

    public static bool HoldIsStale(PosFolioHold hold, DateTimeOffset now) => HoldAgeHours(hold, now) >= StaleAfter.TotalHours;

    /// <summary>The list with <paramref name="hold"/> in place of the one with the same operation id, or added.</summary>
    public static IReadOnlyList<PosFolioHold> UpsertHold(IReadOnlyList<PosFolioHold> holds, PosFolioHold hold) =>
        holds.Any(h => h.OpId == hold.OpId) ? holds.Select(h => h.OpId == hold.OpId ? hold : h).ToList() : [.. holds, hold];

    /// <summary>Lays holds saved here over the owner's folios until the owner's copy has them as new or newer.</summary>
    public static IReadOnlyList<PosFolio> OverlayLocalHolds(IReadOnlyList<PosFolio> folios, IReadOnlyDictionary<string, List<PosFolioHold>> local) =>
        folios.Select(f =>
        {
            if (!local.TryGetValue(f.Id, out var mine) || mine.Count == 0) return f;
            var holds = f.HoldList;
            foreach (var h in mine)
                if (!holds.Any(o => o.OpId == h.OpId && string.CompareOrdinal(o.At, h.At) >= 0)) holds = UpsertHold(holds, h);
            return f with { Holds = holds };
        }).ToList();

    /// <summary>The interrupted hold of the location's journal (the oldest); null when none or the journal is unreadable.</summary>
    public static PendingHold? ReadPendingHold(IJournalStorage journal, string locationId)
    {
        try { return Load(journal, locationId).OrderBy(p => p.At, StringComparer.Ordinal).FirstOrDefault(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    public static void ClearPendingHold(IJournalStorage journal, string locationId, string opId)
    {
        try
        {
            var list = Load(journal, locationId);
            if (list.RemoveAll(p => p.OpId == opId) == 0) return;
            if (list.Count == 0) journal.Delete(locationId);
            else journal.Write(locationId, JsonSerializer.Serialize(list, Json));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
    }

    /// <summary>Journals the hold, then asks the terminal to hold the amount.</summary>
    public static async Task<PlaceHoldResult> PlaceHoldAsync(IHoldBridge bridge, PendingHold pending, IJournalStorage journal, string locationId, string? by)
    {
        try
        {
            var list = Load(journal, locationId);
            list.RemoveAll(p => p.OpId == pending.OpId);
            list.Add(pending);
            journal.Write(locationId, JsonSerializer.Serialize(list, Json));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { return new PlaceHoldResult.JournalFailed(e.Message); }
        TerminalOutcome<TerminalChargeResult> o;
        try
        {
            o = await bridge.PreauthAsync(new TerminalPreauthRequest(pending.OpId, pending.AmountMinor, pending.Currency, pending.DeviceId, pending.FolioId))
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { o = new(false, false, null, e.Message); }
        if (o is { Ok: true, Value: { Approved: true } r }) return new PlaceHoldResult.Held(HoldOf(pending, r));
        if (o.Ok || o.NotSent)
        {
            ClearPendingHold(journal, locationId, pending.OpId);
            return o.Error is "HTTP 404" or "not_supported" or "unsupported"
                ? new PlaceHoldResult.Unsupported()
                : new PlaceHoldResult.Declined(o.Value?.Message ?? o.Error);
        }
        return await ResumeHoldAsync(bridge, pending, journal, locationId, by).ConfigureAwait(false);
    }

    /// <summary>Asks the terminal what became of a journaled hold: held, never happened (the record goes) or still unknown.</summary>
    public static async Task<PlaceHoldResult> ResumeHoldAsync(IHoldBridge bridge, PendingHold pending, IJournalStorage journal, string locationId, string? by)
    {
        TerminalOutcome<TerminalTransactionStatus> o;
        try { o = await bridge.ReconcileAsync(pending.OpId, pending.DeviceId ?? "").ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { o = new(false, false, null, e.Message); }
        if (o is { Ok: true, Value: { Approved: true } s })
            return new PlaceHoldResult.Held(HoldOf(pending, s.Transaction));
        if (o is { Ok: true, Value.NotCharged: true })
        {
            ClearPendingHold(journal, locationId, pending.OpId);
            return new PlaceHoldResult.Declined(o.Value.Transaction?.Message);
        }
        return new PlaceHoldResult.Unknown(o.Error);
    }

    /// <summary>Releases a hold on the terminal: (released, the error when not, the terminal's answer).</summary>
    public static async Task<(bool Ok, string? Error, Garvora.Core.Models.TerminalVoidResult? Result)> ReleaseHoldAsync(
        IHoldBridge bridge, PosFolioHold hold, string? terminalId)
    {
        if (string.IsNullOrEmpty(hold.TransactionId)) return (false, "no transaction", null);
        var o = await bridge.VoidAsync(terminalId ?? hold.DeviceId ?? "", hold.OpId, hold.TransactionId).ConfigureAwait(false);
        return o is { Ok: true, Value.Approved: true } ? (true, null, o.Value) : (false, o.Value?.Message ?? o.Error, o.Value);
    }

    private static PosFolioHold HoldOf(PendingHold p, TerminalChargeResult? r) => new()
    {
        OpId = p.OpId,
        AmountMinor = r is { AmountMinor: > 0 } ? r.AmountMinor : p.AmountMinor,
        Currency = p.Currency,
        Status = "held",
        At = p.At,
        DeviceId = r?.DeviceId ?? p.DeviceId,
        Vendor = p.Vendor,
        TransactionId = r?.TransactionId ?? p.OpId,
        CardMask = r?.CardMask,
        Brand = r?.Brand,
    };

    private static List<PendingHold> Load(IJournalStorage journal, string locationId) =>
        journal.Read(locationId) is { Length: > 0 } text ? JsonSerializer.Deserialize<List<PendingHold>>(text, Json) ?? [] : [];
}
