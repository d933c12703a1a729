using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.Controller;

/// <summary>The rules of the ticket's blocks: guests, sent-line locks, the table timer, tips, the dock's labels and glyphs.</summary>
public static class PosTicketBlocks
{
    /// <summary>The tip percentages offered when the location sets none.</summary>
    public static readonly IReadOnlyList<double> DefaultTipPresets = [5, 10, 15];

    /// <summary>The dock shows labels from 360 DIPs (420 on touch, where keys are wider); narrower it shows glyphs.</summary>
    public static bool DockLabels(double width, bool touch) => width >= (touch ? 420 : 360);

    /// <summary>The guest strip shows where the screen offers guests, at tables, with a location.</summary>
    public static bool GuestAssignOn(TakingUi ui, bool guestsOption, PosServiceMode mode) =>
        guestsOption && mode == PosServiceMode.Table && ui.Location is not null;

    /// <summary>A per-guest bill makes sense from two guests on.</summary>
    public static bool GuestBillOn(int guests) => guests >= 2;

    /// <summary>The header's guest boxes that are present (<paramref name="present"/>), in the screen's order.</summary>
    public static IReadOnlyList<string> GuestsRow(PosScreenView screen, IReadOnlyCollection<string> present) =>
        PosScreenBlocks.Arrange(screen, present);

    /// <summary>
    /// The leading glyph of a command label (an emoji or symbol before the first space: "📂 Open bills" → "📂"); the
    /// label itself when it starts with a letter or digit.
    /// </summary>
    public static string IconOnly(string label)
    {
        var space = label.IndexOf(' ');
        if (space <= 0) return label;
        var head = label[..space];
        return head.EnumerateRunes().Any(r => Rune.IsLetterOrDigit(r)) ? label : head;
    }

    /// <summary>
    /// A sent line locks when the view locks sent lines and the ticket adds to a live order — unless it was added on this
    /// register in this session and no pre-check holds the order, or the cashier may administer the hall.
    /// </summary>
    public static PosSentLineMark LineMark(bool lockOn, bool liveOrder, bool sessionLine, bool hallAdmin, bool precheckHolds) =>
        !lockOn || !liveOrder || hallAdmin || sessionLine && !precheckHolds ? PosSentLineMark.None : PosSentLineMark.Locked;

    /// <summary>A locked line's quantity: whole numbers plain, fractions with up to three decimals.</summary>
    public static string LockedQty(double quantity) => "× " + quantity.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A printed pre-check holds the order: its sent lines no longer change.</summary>
    public static bool PrecheckHolds(TakingUi ui) => ui.TargetOrder?.Status is "precheck" or "bill";

    /// <summary>Whether the view locks sent lines (<c>sentLock</c> in the appearance; on by default).</summary>
    public static bool SentLockOn(PosViewSettings view) => AppearanceFlag(view.AppearanceJson, "sentLock") ?? true;

    /// <summary>Whether the ticket's blocks follow the web order (<c>webTicketOrder</c>).</summary>
    public static bool WebBlockOrder(PosViewSettings view) => AppearanceFlag(view.AppearanceJson, "webTicketOrder") ?? false;

    /// <summary>Minutes without a new round after which a table counts as idle (<c>tableIdleMinutes</c>); null: never.</summary>
    public static int? TableIdleMinutes(string? appearanceJson) =>
        Appearance(appearanceJson)?["tableIdleMinutes"] is JsonValue v && v.TryGetValue(out int m) && m > 0 ? m : null;

    /// <summary>The table timer's chip: how long the bill is open, as "⏱ h:mm".</summary>
    public static string TableTimerLabel(DravaTra.Icons.PosBillTimer timer) =>
        "⏱ " + (timer.Minutes / 60).ToString(CultureInfo.InvariantCulture) + ":" + (timer.Minutes % 60).ToString("00", CultureInfo.InvariantCulture);

    /// <summary>The table timer shows at tables on an order seated at a table.</summary>
    public static bool TableTimerOn(TakingUi ui, PosServiceMode mode) => mode == PosServiceMode.Table && ui.Table is not null;

    /// <summary>Tips are offered on the ticket where the location offers tip presets or the ticket has a tip.</summary>
    public static bool TipsOn(TakingUi ui) => ui.TicketTip is not null || ui.Location?.TipPresets is { Count: > 0 };

    /// <summary>The percentages to offer: the location's (positive, once each, ascending), else the defaults.</summary>
    public static IReadOnlyList<double> TipPresets(IReadOnlyList<double>? presets)
    {
        var own = (presets ?? []).Where(p => p > 0 && p <= 100).Distinct().Order().ToList();
        return own.Count > 0 ? own : DefaultTipPresets;
    }

    /// <summary>The tip in money: the percent of the subtotal, or the custom amount typed (unreadable text is no tip).</summary>
    public static double TipAmount(PosTicketTip tip, double subtotal)
    {
        if (tip.Custom)
            return double.TryParse(tip.CustomText.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v > 0
                ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : 0;
        return tip.Percent is { } p ? Math.Round(Math.Max(0, subtotal) * p / 100, 2, MidpointRounding.AwayFromZero) : 0;
    }

    /// <summary>Picks a percent, or clears it when it is the one picked.</summary>
    public static PosTicketTip TogglePercent(PosTicketTip tip, double percent) =>
        !tip.Custom && tip.Percent == percent ? tip with { Percent = null } : new PosTicketTip(percent);

    /// <summary>Switches the custom amount on (keeping what was typed) or off.</summary>
    public static PosTicketTip ToggleCustom(PosTicketTip tip) =>
        tip.Custom ? tip with { Custom = false } : tip with { Custom = true, Percent = null };

    private static JsonObject? Appearance(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonNode.Parse(json) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    private static bool? AppearanceFlag(string? json, string key) =>
        ViewJson.Bool(Appearance(json)?[key]);
}
