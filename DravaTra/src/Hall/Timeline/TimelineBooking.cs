using System.Text.Json.Nodes;
using Garvora.Orders.Hall;

namespace DravaTra.Hall.Timeline;

/// <summary>
/// Booking rules of the timeline: which reservations still count, their time windows, overlaps at
/// a table, the form's checks, and the bodies of a new booking and of an edit.
/// </summary>
public static class TimelineBooking
{
    public const int MinParty = 1, MaxParty = 50, MinDuration = 15, MaxDuration = 12 * 60, DefaultDuration = 120;

    private static readonly HashSet<string> Final = new(StringComparer.OrdinalIgnoreCase) { "completed", "cancelled", "canceled", "no_show" };

    /// <summary>The durations the form offers, in minutes.</summary>
    public static IReadOnlyList<int> Durations { get; } = [60, 90, 120, 150, 180, 240];

    /// <summary>A booking that still holds its table: not completed, cancelled or a no-show.</summary>
    public static bool Editable(Reservation r) => !Final.Contains(r.Status ?? "");

    /// <summary>The booking's time as Unix ms (start, end); null without a readable start.</summary>
    public static (long Start, long End)? Window(Reservation r) =>
        HallLogic.ParseIsoMillis(r.Start) is { } s ? (s, s + (r.DurationMinutes > 0 ? r.DurationMinutes : DefaultDuration) * 60_000L) : null;

    public static bool Overlap(long start1, long end1, long start2, long end2) => start1 < end2 && start2 < end1;

    /// <summary>Whether [start, end) at table <paramref name="codeId"/> collides with another live booking.</summary>
    public static bool Collides(string codeId, long start, long end, IReadOnlyList<Reservation> all, string? exceptId) =>
        codeId.Length > 0 && all.Any(o => o.Id != exceptId && Editable(o) && o.CodeId == codeId
            && Window(o) is { } w && Overlap(start, end, w.Start, w.End));

    /// <summary>Whether the booking may move to table <paramref name="codeId"/> without overlapping another there.</summary>
    public static bool CanMoveTo(Reservation r, string codeId, IReadOnlyList<Reservation> all) =>
        Window(r) is not { } w || !Collides(codeId, w.Start, w.End, all, r.Id);

    public static TimelineDraft DraftOf(Reservation r, string tableName) =>
        new(r.CodeId ?? "", tableName, HallLogic.ParseIsoMillis(r.Start) ?? 0,
            r.DurationMinutes > 0 ? r.DurationMinutes : DefaultDuration, r.PartySize, r.Name ?? "", r.Phone ?? "", r.Comment);

    /// <summary>The first problem of the form; null when it can be saved.</summary>
    public static TimelineDraftError? Validate(TimelineDraft d, IReadOnlyList<Reservation> entries, string? editingId)
    {
        if (string.IsNullOrWhiteSpace(d.Name)) return TimelineDraftError.NameRequired;
        if (d.PartySize is < MinParty or > MaxParty) return TimelineDraftError.PartyRange;
        if (d.DurationMinutes is < MinDuration or > MaxDuration) return TimelineDraftError.DurationRange;
        if (Collides(d.TableId, d.StartMs, d.StartMs + d.DurationMinutes * 60_000L, entries, editingId)) return TimelineDraftError.Overlap;
        return null;
    }

    /// <summary>The body of a new booking.</summary>
    public static JsonObject Input(TimelineDraft d)
    {
        var o = new JsonObject
        {
            ["name"] = d.Name.Trim(), ["partySize"] = d.PartySize, ["start"] = HallLogic.Iso(d.StartMs),
            ["durationMinutes"] = d.DurationMinutes, ["status"] = "confirmed",
        };
        if (d.Phone.Trim() is { Length: > 0 } phone) o["phone"] = phone;
        if (d.TableId.Length > 0) { o["codeId"] = d.TableId; o["tableLabel"] = d.TableName; }
        if (!string.IsNullOrWhiteSpace(d.Comment)) o["comment"] = d.Comment.Trim();
        return o;
    }

    /// <summary>Only the fields the form changed; null when nothing changed.</summary>
    public static JsonObject? EditPatch(Reservation r, TimelineDraft d)
    {
        var patch = new JsonObject();
        if (d.Name.Trim() != (r.Name ?? "")) patch["name"] = d.Name.Trim();
        if (d.Phone.Trim() != (r.Phone ?? "")) patch["phone"] = d.Phone.Trim();
        if (d.PartySize != r.PartySize) patch["partySize"] = d.PartySize;
        if (d.StartMs != HallLogic.ParseIsoMillis(r.Start)) patch["start"] = HallLogic.Iso(d.StartMs);
        if (d.DurationMinutes != (r.DurationMinutes > 0 ? r.DurationMinutes : DefaultDuration)) patch["durationMinutes"] = d.DurationMinutes;
        if ((d.Comment ?? "") != (r.Comment ?? "")) patch["comment"] = d.Comment ?? "";
        return patch.Count == 0 ? null : patch;
    }
}
