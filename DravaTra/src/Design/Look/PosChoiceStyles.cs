using DravaTra.Catalog;
using DravaTra.Design.Model;
using DravaTra.Money.NetworkReturn;

namespace DravaTra.Design.Look;

/// <summary>How a choice (order type, service mode, table, quantity) is drawn and how its buttons behave.</summary>
public static class PosChoiceStyles
{
    /// <summary>
    /// The view of a choice: the style its look asks for when this surface supports it and it fits (a split needs
    /// room for the arrow, a pinned row for its entries), else the first supported style of the zone's order
    /// (<c>segments</c>, <c>split</c>, <c>sheet</c>, <c>button</c> in a row; <c>sheet</c>, <c>button</c> in a menu).
    /// The pick is remembered for the shift when the look says so.
    /// </summary>
    public static PosChoiceView View(PosChoiceViewInput input)
    {
        bool Usable(string style) => input.Supports.Contains(style)
            && style switch
            {
                "split" => input.FitsSplit != false,
                "pinned" => input.FitsPinned != false,
                "segments" => input.ZoneRender == "row",
                _ => true,
            };
        var asked = PosDesignJson.Str(input.Look?["style"]);
        string[] order = input.ZoneRender == "row" ? ["segments", "split", "sheet", "button"] : ["sheet", "button"];
        var style = asked is not null && Usable(asked) ? asked
            : order.FirstOrDefault(Usable) ?? input.Supports.FirstOrDefault() ?? "button";
        return new PosChoiceView(style, PosDesignJson.Str(input.Look?["remember"]) == "shift" ? "shift" : null);
    }

    /// <summary>Whether a split button fits: the main part (at least the target size) and its arrow within the room.</summary>
    public static bool SplitFits(double room, double targetDip, double labelDip, PosLookInput input) =>
        Math.Max(targetDip, labelDip) + ArrowMinDip(input) <= room;

    /// <summary>The narrowest a choice's arrow may be: a finger's floor with touch, 28 DIPs with a mouse.</summary>
    public static double ArrowMinDip(PosLookInput input) => input.Touch ? input.Floor(false) : 28;

    /// <summary>Whether the current value is other than the base one (the button is then marked).</summary>
    public static bool IsNonBase(string? current, string baseValue) =>
        !string.IsNullOrEmpty(current) && !string.Equals(current, baseValue, StringComparison.Ordinal);

    /// <summary>
    /// A tap on the quantity preset's main button: an armed quantity is disarmed; else the last quantity is armed
    /// again; with none yet the "other" entry opens.
    /// </summary>
    public static (PosChoicePresetState State, PosChoicePresetAction Action) PresetPrimary(PosChoicePresetState state) =>
        state.Pending is not null ? (state with { Armed = null }, PosChoicePresetAction.DISARM_QTY)
        : state.Last is { } last ? (state with { Armed = last }, PosChoicePresetAction.ARM_QTY)
        : (state, PosChoicePresetAction.OPEN_OTHER);
}
