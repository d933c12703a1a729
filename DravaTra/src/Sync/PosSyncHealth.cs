using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync;

namespace DravaTra.Sync;

/// <summary>
/// The health of the register's sync journal as the shell shows it: what waits to be sent (money
/// among it), what the location's bridge holds, payments of unknown outcome, refusals, how long the
/// till may work offline, free disk, and when the cloud last answered; with the next step and how
/// urgent it is.
/// </summary>
public static class PosSyncHealth
{
    /// <summary>How a line reads.</summary>
    public enum Tone { Info, Good, Warning, Bad }

    /// <summary>How urgent the next step is: all fine, keep an eye on it, act now.</summary>
    public enum Risk { Ok, Watch, Attention }

    /// <summary>A waiting command: its journal place, route, whether it moves money (amount and currency when known), when it was made (Unix ms), its phase (<c>waiting</c>, <c>sending</c>, <c>uncertain</c>) and whether the location's bridge holds it.</summary>
    public sealed record Entry(string OperationId, long Seq, string Route, bool Financial, double? Amount, string? Currency,
        long CreatedAtMs, string Phase, bool Bridge);

    /// <summary>The offline window: its mode (<c>station</c>, <c>clock</c> when the clock is doubted, <c>none</c>), until when the data is valid and by when it must sync (Unix ms).</summary>
    public sealed record Window(string Mode, long? ExpMs = null, long? SyncUntilMs = null);

    /// <summary>Free disk and what the register needs (bytes); <see cref="Low"/> when it runs short.</summary>
    public sealed record Storage(long? FreeBytes, long? NeedBytes)
    {
        public bool Low => FreeBytes is { } f && NeedBytes is { } n && f < n;
    }

    /// <summary>What a snapshot is built from.</summary>
    public sealed record Input(IReadOnlyList<Entry> Entries, long NowMs, string? LocationId, string? InstallationId, string? Surface,
        IReadOnlySet<string>? BridgeHeld, long? LastCloudReceiptMs, int Failed, int OthersWaiting, Window? Window, Storage? Storage);

    /// <summary>
    /// The health at <see cref="AsOfMs"/>: the waiting entries (or only their count, <see cref="Incomplete"/>,
    /// when the journal could not be read), refusals, other people's waiting commands, the cloud's
    /// last answer, the offline window and the disk.
    /// </summary>
    public sealed record Snapshot(long AsOfMs, IReadOnlyList<Entry> Pending, int Waiting, int Failed, int OthersWaiting, bool Incomplete,
        long? LastCloudReceiptMs, Window Window, Storage Storage, string? LocationId, string? InstallationId, string? Surface);

    /// <summary>The next step: how urgent, and which (<c>none</c>, <c>sending</c>, <c>offline</c>, <c>check</c>, <c>review</c>, <c>renew</c>, <c>connect</c>, <c>storage</c>).</summary>
    public sealed record Advice(Risk Risk, string Step);

    /// <summary>A line of the attention bar: its automation tag, text and tone.</summary>
    public sealed record Line(string Tag, string Text, Tone Tone);

    /// <summary>How long waiting commands may sit while the cloud is reachable before the bar asks to check.</summary>
    public const long StuckMs = 10 * 60_000;

    /// <summary>Commands still on their way count (not refused, not set aside).</summary>
    public static bool Counted(JournalRow h) =>
        !h.IsQuarantined && h.State is CommandState.Pending or CommandState.InFlight or CommandState.Deferred or CommandState.Uncertain or CommandState.Recovering;

    /// <summary>A money command needs its body for the amount.</summary>
    public static bool NeedsBody(JournalRow h) => h.Financial;

    /// <summary>The entry of a counted head (the amount from its body when given); null for a head that does not count.</summary>
    public static Entry? EntryOf(JournalRow h, CommandRecord? body, IReadOnlySet<string>? bridgeHeld)
    {
        if (!Counted(h)) return null;
        var phase = h.State switch
        {
            CommandState.InFlight => "sending",
            CommandState.Uncertain or CommandState.Recovering => "uncertain",
            _ => "waiting",
        };
        var (amount, currency) = body is null ? (null, null) : AmountOf(body.PayloadJson);
        return new Entry(h.OperationId, h.Seq, h.Route, h.Financial, amount, currency, h.CreatedAtMs, phase, bridgeHeld?.Contains(h.OperationId) == true);
    }

    private static (double?, string?) AmountOf(string payload)
    {
        try
        {
            var o = JsonNode.Parse(payload) as JsonObject;
            var inner = o?["payload"] as JsonObject ?? o;
            var amount = (inner?["amount"] ?? inner?["total"]) is JsonValue v && v.TryGetValue<double>(out var d) ? d : (double?)null;
            return (amount, (string?)(inner?["currency"] as JsonValue) ?? (string?)(o?["currency"] as JsonValue));
        }
        catch (System.Text.Json.JsonException) { return (null, null); }
    }

    public static Window WindowOf(bool stationValid, long? bundleExpSec, long? syncUntilSec, bool clockUncertain) =>
        !stationValid ? new Window("none") : new Window(clockUncertain ? "clock" : "station", bundleExpSec * 1000, syncUntilSec * 1000);

    public static Storage StorageOf(long? freeBytes, long? needBytes) => new(freeBytes, needBytes);

    public static Snapshot Build(Input i) =>
        new(i.NowMs, i.Entries, i.Entries.Count, i.Failed, i.OthersWaiting, false, i.LastCloudReceiptMs,
            i.Window ?? new Window("none"), i.Storage ?? new Storage(null, null), i.LocationId, i.InstallationId, i.Surface);

    /// <summary>The snapshot from the journal's records; without them (a writer holds the journal) from the status counts alone.</summary>
    public static Snapshot FromJournal(IReadOnlyList<CommandRecord>? heads, SyncStatus status, long nowMs, string? locationId,
        string? installationId, string? surface, IReadOnlySet<string>? bridgeHeld, long? lastCloudReceiptMs, Window? window, Storage? storage)
    {
        if (heads is null)
            return Build(new Input([], nowMs, locationId, installationId, surface, bridgeHeld, lastCloudReceiptMs, status.Failed,
                status.OthersWaiting, window, storage)) with { Waiting = status.Waiting, Incomplete = true };
        var entries = heads.Select(r => EntryOf(JournalRow.Of(r), r, bridgeHeld)).OfType<Entry>().ToList();
        return Build(new Input(entries, nowMs, locationId, installationId, surface, bridgeHeld, lastCloudReceiptMs, status.Failed,
            status.OthersWaiting, window, storage));
    }

    /// <summary>
    /// The next step at <paramref name="nowMs"/>: refusals to review, a full disk, money of unknown
    /// outcome, commands stuck while the cloud is reachable, an offline window closing or gone; else
    /// sending or working offline; else nothing.
    /// </summary>
    public static Advice NextStep(Snapshot s, bool cloudReachable, long nowMs)
    {
        if (s.Failed > 0) return new(Risk.Attention, "review");
        if (s.Storage.Low) return new(Risk.Attention, "storage");
        if (s.Pending.Any(e => e.Phase == "uncertain")) return new(Risk.Attention, "check");
        if (s.Waiting == 0) return new(Risk.Ok, "none");
        var oldest = s.Pending.Count > 0 ? s.Pending.Min(e => e.CreatedAtMs) : (long?)null;
        if (cloudReachable)
            return oldest is { } o && nowMs - o > StuckMs && (s.LastCloudReceiptMs ?? 0) < o ? new(Risk.Attention, "check") : new(Risk.Watch, "sending");
        if (s.Window.Mode == "none" || s.Window.ExpMs <= nowMs) return new(Risk.Attention, "connect");
        if (s.Window.SyncUntilMs is { } by && by - nowMs < 86_400_000) return new(Risk.Attention, "renew");
        return new(Risk.Watch, "offline");
    }

    public static bool NeedsAttention(Advice next) => next.Risk != Risk.Ok;

    /// <summary>The bar's lines (<paramref name="time"/> and <paramref name="date"/> format Unix ms).</summary>
    public static IReadOnlyList<Line> Lines(Snapshot s, Advice next, PosText text, Func<long, string> time, Func<long, string> date)
    {
        string F(string key, string en, params (string K, object V)[] a) =>
            a.Aggregate(text[key, en], (t, p) => t.Replace("{" + p.K + "}", Convert.ToString(p.V, CultureInfo.CurrentCulture), StringComparison.Ordinal));
        var urgent = next.Risk == Risk.Attention ? Tone.Warning : Tone.Info;
        var lines = new List<Line>();
        if (s.Incomplete) lines.Add(new("pos-sync-health-incomplete", F("SyncHealthIncomplete", "The journal is busy: only counts are shown"), Tone.Info));
        if (s.Waiting > 0)
        {
            var oldest = s.Pending.Count > 0 ? s.Pending.Min(e => e.CreatedAtMs) : s.AsOfMs;
            lines.Add(new("pos-sync-health-queue", F("SyncHealthQueue", "{n} operations wait to be sent, the oldest from {time}", ("n", s.Waiting), ("time", time(oldest))), urgent));
        }
        var money = s.Pending.Where(e => e.Financial).ToList();
        var known = money.Where(e => e.Amount is not null).GroupBy(e => e.Currency ?? "")
            .Select(g => (g.Sum(e => e.Amount!.Value).ToString("N2", CultureInfo.CurrentCulture) + (g.Key.Length > 0 ? " " + g.Key : ""))).ToList();
        if (known.Count > 0) lines.Add(new("pos-sync-health-money", F("SyncHealthMoney", "Money among them: {money}", ("money", string.Join(", ", known))), urgent));
        if (money.Count(e => e.Amount is null) is > 0 and var unknown)
            lines.Add(new("pos-sync-health-money-unknown", F("SyncHealthMoneyUnknown", "{n} money operations of unknown amount", ("n", unknown)), urgent));
        if (s.Pending.Count(e => e.Phase == "uncertain") is > 0 and var uncertain)
            lines.Add(new("pos-sync-health-uncertain", F("SyncHealthUncertain", "{n} payments of unknown outcome: check them", ("n", uncertain)), Tone.Bad));
        if (s.Pending.Count(e => e.Bridge) is > 0 and var held)
            lines.Add(new("pos-sync-health-bridge", F("SyncHealthBridge", "{n} handed to the location's bridge", ("n", held)), Tone.Good));
        switch (s.Window)
        {
            case { Mode: "none" } when s.Waiting > 0:
                lines.Add(new("pos-sync-health-window", F("SyncHealthWindowUnknown", "This register has no offline permit"), Tone.Warning));
                break;
            case { ExpMs: { } exp } when exp <= s.AsOfMs:
                lines.Add(new("pos-sync-health-window", F("SyncHealthWindowClosed", "Offline work ended on {date}", ("date", date(exp))), Tone.Bad));
                break;
            case { ExpMs: { } exp, SyncUntilMs: { } until } when next.Step == "renew":
                lines.Add(new("pos-sync-health-renew", F("SyncHealthRenew", "Connect to renew offline work by {date}", ("date", date(until))), Tone.Warning));
                break;
            case { ExpMs: { } exp, SyncUntilMs: var until }:
                lines.Add(new("pos-sync-health-window", F("SyncHealthWindow", "Offline work allowed until {exp}, sync by {until}", ("exp", date(exp)), ("until", until is { } u ? date(u) : "—")), Tone.Info));
                break;
        }
        if (s.Storage.Low) lines.Add(new("pos-sync-health-storage", F("SyncHealthStorageLow", "The disk is nearly full"), Tone.Bad));
        lines.Add(s.LastCloudReceiptMs is { } last
            ? new("pos-sync-health-last-cloud", F("SyncHealthLastCloud", "The cloud last answered at {time}", ("time", time(last))), Tone.Info)
            : new("pos-sync-health-last-cloud", F("SyncHealthLastCloudUnknown", "No answer from the cloud yet"), Tone.Info));
        return lines;
    }
}
