using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.Comp;
using DravaTra.Taking;
using Garvora.Orders.Taking;

namespace Garvora.Core.Models;

/// <summary>
/// The "more" tray of a ticket line: what it offers for the line, the kitchen workflow steps of a sent line, and the
/// line discount (percent or amount of this line's gross) with its preview, approval and reason rules.
/// </summary>
public static class PosLineMore
{
    /// <summary>A workflow step: the status it moves the line to, the key of its caption, and its look (<c>primary</c>, <c>danger</c>, <c>normal</c>).</summary>
    public sealed record Transition(string To, string LabelKey, string Style);

    /// <summary>A preset value of the line discount.</summary>
    public sealed record Preset(double Value);

    private static readonly double[] AmountShares = [0.1, 0.25, 0.5];

    /// <summary>The line is cancelled or rejected.</summary>
    public static bool Cancelled(TicketLine line) =>
        line.WorkflowStatus is "rejected" || TakingScreen.StatusOf(line.WorkflowStatus) == SentLineStatus.Cancelled;

    /// <summary>
    /// What the tray offers, in tray order: nothing for a cancelled line; the item card and the discount when the menu
    /// knows the item; a note where notes are on; cooking ahead for a held or parked line; the workflow steps of a line of
    /// an order for a hall admin; the discount (or taking it off) where discounts are allowed.
    /// </summary>
    public static IReadOnlyList<PosLineMoreItem> Items(PosLineMoreFacts f)
    {
        if (f.Cancelled) return [];
        var items = new List<PosLineMoreItem>();
        if (f.DiscountAvailable) items.Add(PosLineMoreItem.ItemInfo);
        if (f.NotesAllowed) items.Add(PosLineMoreItem.Note);
        if (f.DiscountAllowed && f.DiscountAvailable && !f.HasDiscount) items.Add(PosLineMoreItem.Discount);
        if (f.DiscountAllowed && f.HasDiscount) items.Add(PosLineMoreItem.RemoveDiscount);
        if (f.Held || f.Saved) items.Add(PosLineMoreItem.PrepAhead);
        if (f.Committed && f.CanHallAdmin && !f.Held && !f.Saved) items.Add(PosLineMoreItem.Workflow);
        return items;
    }

    /// <summary>Whether the line gets the ⋯ key: the tray has something to offer.</summary>
    public static bool Shown(PosLineMoreFacts f) => Items(f).Count > 0;

    /// <summary>The line's kitchen state.</summary>
    public static SentLineStatus Status(TicketLine line) => TakingScreen.StatusOf(line.WorkflowStatus);

    /// <summary>The caption of a kitchen state.</summary>
    public static string StateLabel(PosLineMoreTexts t, SentLineStatus state) => state switch
    {
        SentLineStatus.Preparing => t.StatePreparing,
        SentLineStatus.Ready => t.StateReady,
        SentLineStatus.Served => t.StateServed,
        SentLineStatus.Cancelled => t.StateCancelled,
        _ => t.StateSent,
    };

    /// <summary>
    /// The steps from a state: sent → cooking, cooking → ready, ready → served (at a table) or handed over (else), and one
    /// step back from ready and served; a line not served yet may be cancelled. A cancelled line has none.
    /// </summary>
    public static IReadOnlyList<Transition> Transitions(SentLineStatus state, bool dineIn) => state switch
    {
        SentLineStatus.Sent => [new("in_progress", "start", "primary"), new("cancelled", "cancel", "danger")],
        SentLineStatus.Preparing => [new("ready", "ready", "primary"), new("cancelled", "cancel", "danger")],
        SentLineStatus.Ready => [new("served", dineIn ? "serve" : "handOver", "primary"), new("in_progress", "back", "normal")],
        SentLineStatus.Served => [new("ready", "back", "normal")],
        _ => [],
    };

    /// <summary>The caption of a step's key; an unknown key as it is.</summary>
    public static string ActionLabel(PosLineMoreTexts t, string labelKey) => labelKey switch
    {
        "start" => t.ActionStart,
        "ready" => t.ActionReady,
        "serve" => t.ActionServe,
        "handOver" => t.ActionHandOver,
        "back" => t.ActionBack,
        "cancel" => t.ActionCancel,
        _ => labelKey,
    };

    /// <summary>The sheet's type for the line's discount: <c>amount</c> for an amount, else <c>pct</c> (also for a line without one).</summary>
    public static string WindowType(JsonObject? lineDiscount) =>
        lineDiscount?["type"] is JsonValue v && v.TryGetValue(out string? type) && type == PosCheckDiscountRule.Amount
            ? PosCheckDiscountRule.Amount : PosCheckDiscountRule.Percent;

    /// <summary>A percent discount (at most 100); null for none.</summary>
    public static PosCheckDiscountRule? PctRule(double pct) =>
        pct > 0 ? new PosCheckDiscountRule(PosCheckDiscountRule.Percent, Math.Round(Math.Min(pct, 100), 2), null) : null;

    /// <summary>An amount off the line, never above its gross; null for none.</summary>
    public static PosCheckDiscountRule? AmountRule(double amount, double gross) =>
        amount > 0 && gross > 0
            ? new PosCheckDiscountRule(PosCheckDiscountRule.Amount, Math.Round(Math.Min(amount, gross), 2, MidpointRounding.AwayFromZero), null)
            : null;

    /// <summary>What the discount takes off the line's gross.</summary>
    public static double Damage(PosCheckDiscountRule rule, double gross) => PosCheckDiscount.Damage(rule, gross);

    /// <summary>"Latte: −0.50 € → 4.00 €": the discount and what the line then costs.</summary>
    public static string Preview(string name, double amount, double gross, string currencySymbol) =>
        $"{name}: −{Money(amount)} {currencySymbol} → {Money(Math.Max(0, gross - amount))} {currencySymbol}";

    /// <summary>The warning under a percent above the operator's limit; null within it, and for an amount.</summary>
    public static string? OverLimitHint(RolePermissions? permissions, PosLineMoreTexts t, double? pct) =>
        pct is { } p && PosPermissions.DiscountNeedsApproval(permissions, p)
            ? t.OverLimit.Replace("{max}", (permissions?.MaxDiscountPercent ?? 0).ToString("0.##", CultureInfo.InvariantCulture) + "%", StringComparison.Ordinal)
            : null;

    /// <summary>The discount, as a share of the line's gross, is above the operator's limit (any discount without known permissions).</summary>
    public static bool NeedsApproval(RolePermissions? permissions, PosCheckDiscountRule rule, double gross) =>
        PosCheckDiscount.NeedsApproval(permissions, rule, gross);

    /// <summary>A reason is asked of an operator whose discounts may go to a manager (one who may not give every discount alone).</summary>
    public static bool RequireReason(RolePermissions? permissions) => PosPermissions.DiscountNeedsApproval(permissions, 100);

    /// <summary>The chips of a type: the usual percents, or a tenth, a quarter and half of the line's gross; none for a line without a price.</summary>
    public static IReadOnlyList<Preset> Presets(string type, double gross) =>
        gross <= 0 ? []
        : type == PosCheckDiscountRule.Amount
            ? [.. AmountShares.Select(s => Math.Round(gross * s, 2, MidpointRounding.AwayFromZero)).Where(v => v > 0).Distinct().Select(v => new Preset(v))]
            : [.. PosCheckDiscount.Presets.Select(p => new Preset(p))];

    /// <summary>"Latte · −10%" for the approval prompt and the risk log.</summary>
    public static string Detail(string name, PosCheckDiscountRule rule, string currencySymbol) =>
        name + " · " + PosCheckDiscount.Detail(rule, currencySymbol);

    /// <summary>The line discount as the order stores it: <c>{type: percent|amount, value, reason}</c> (a percent also as <c>pct</c>).</summary>
    public static JsonObject Rule(PosCheckDiscountRule rule)
    {
        var pct = rule.Type == PosCheckDiscountRule.Percent;
        var o = new JsonObject { ["type"] = pct ? "percent" : "amount", ["value"] = rule.Value, ["reason"] = rule.Reason };
        if (pct) o["pct"] = rule.Value;
        return o;
    }

    private static string Money(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);
}
