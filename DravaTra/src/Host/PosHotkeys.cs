using DravaTra.Controller;
using Garvora.UI.Input;

namespace DravaTra.Host;

/// <summary>
/// The register's key matrix: which stroke runs which command on the taking screen and on the payment sheet, the
/// typed keys (digits, <c>*</c>, <c>+</c>, <c>−</c>), the ticket's own keys, and the hints and legend the screens show.
/// Function keys work from anywhere; Delete, arrows and typed keys only outside text fields.
/// </summary>
public static class PosHotkeys
{
    private static readonly (PosHotkey Key, string Stroke)[] Taking =
    [
        (PosHotkey.Search, "F3"), (PosHotkey.ReceiptsHistory, "F4"), (PosHotkey.Park, "F6"), (PosHotkey.CashShift, "F7"),
        (PosHotkey.PayCash, "F8"), (PosHotkey.PayCard, "F9"), (PosHotkey.Submit, "F12"),
    ];

    /// <summary>The ticket's own keys by command id: the discount and the row move.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> TicketKeys { get; } = new Dictionary<string, IReadOnlyList<string>>
    {
        ["discount"] = ["F5"],
        ["moveLine"] = ["↑", "↓"],
    };

    /// <summary>The key's hint as shown on buttons and in the legend.</summary>
    public static string Hint(PosHotkey key) => key switch
    {
        PosHotkey.Quantity => "*",
        PosHotkey.QuantityUp => "+",
        PosHotkey.QuantityDown => "−",
        PosHotkey.Remove => "Delete",
        PosHotkey.Confirm => "Enter",
        _ => Taking.First(t => t.Key == key).Stroke,
    };

    /// <summary>"Search (F3)" for a tooltip.</summary>
    public static string Titled(string text, PosHotkey key) => $"{text} ({Hint(key)})";

    /// <summary>The taking screen's command for a stroke: a bare function key from anywhere (Ctrl+F searches too); Delete only outside text fields.</summary>
    public static PosHotkey? ResolveTaking(PosKeyStroke k, PosKeyField field)
    {
        if (k is { Key: "F", Ctrl: true, Alt: false }) return PosHotkey.Search;
        if (!k.NoMods) return null;
        if (k.Key == "Delete") return field == PosKeyField.None ? PosHotkey.Remove : null;
        foreach (var (key, stroke) in Taking) if (stroke == k.Key) return key;
        return null;
    }

    /// <summary>A typed character outside text fields: <c>*</c> takes the typed quantity, <c>+</c>/<c>-</c> step the selected line.</summary>
    public static PosHotkey? ResolveTypedTaking(string text, PosKeyField field) => field != PosKeyField.None ? null : text switch
    {
        "*" => PosHotkey.Quantity,
        "+" => PosHotkey.QuantityUp,
        "-" or "−" => PosHotkey.QuantityDown,
        _ => null,
    };

    /// <summary>A typed digit (0–9) that stacks into the pending quantity.</summary>
    public static int? TypedDigit(string text) => text is { Length: 1 } && char.IsAsciiDigit(text[0]) ? text[0] - '0' : null;

    /// <summary>The discount key of the ticket.</summary>
    public static bool IsDiscount(PosKeyStroke k) => k.NoMods && TicketKeys["discount"].Contains(k.Key);

    /// <summary>An arrow moving the ticket's selected row (−1 up, +1 down); not inside a multi-line field.</summary>
    public static int? ResolveLineMove(PosKeyStroke k, PosKeyField field) =>
        !k.NoMods || field == PosKeyField.MultiLine ? null : k.Key switch { "ArrowUp" => -1, "ArrowDown" => 1, _ => null };

    /// <summary>The row after moving <paramref name="by"/> from <paramref name="current"/> (from the first or last row without one); null past either end.</summary>
    public static string? MoveLine(IReadOnlyList<string> lineIds, string? current, int by)
    {
        if (lineIds.Count == 0 || by == 0) return null;
        var at = current is null ? -1 : lineIds.ToList().IndexOf(current);
        var next = at < 0 ? (by > 0 ? 0 : lineIds.Count - 1) : at + by;
        return next >= 0 && next < lineIds.Count ? lineIds[next] : null;
    }

    /// <summary>The payment sheet's command for a stroke: the cash and card keys pick the method, Enter or F12 confirms.</summary>
    public static PosHotkey? ResolvePayment(PosKeyStroke k) => !k.NoMods ? null : k.Key switch
    {
        "F8" => PosHotkey.PayCash,
        "F9" => PosHotkey.PayCard,
        "Enter" or "F12" => PosHotkey.Confirm,
        _ => null,
    };

    /// <summary>The payment method a key pays with.</summary>
    public static string MethodOf(PosHotkey key) => key == PosHotkey.PayCard ? "card" : "cash";

    /// <summary>A quick-pay key confirms at once only where the site set instant pay keys; otherwise it focuses the confirm.</summary>
    public static bool QuickPayConfirms(bool instantPayKeys) => instantPayKeys;

    /// <summary>Enter confirms a dialog outside a multi-line field; inside one it takes Ctrl+Enter.</summary>
    public static bool IsDialogConfirm(PosKeyStroke k, PosKeyField field) =>
        k.Key == "Enter" && !k.Alt && !k.Shift && (field == PosKeyField.MultiLine ? k.Ctrl : !k.Ctrl);

    /// <summary>The legend of the matrix keys (keys, what they do), one row per command.</summary>
    public static IReadOnlyList<(string Keys, string Label)> LegendRows(Func<PosHotkey, string> label, PosHotkeysTexts t) =>
    [
        .. Taking.Select(x => (x.Key == PosHotkey.Search ? x.Stroke + " / Ctrl+F" : x.Stroke, label(x.Key))),
        (Hint(PosHotkey.Quantity), label(PosHotkey.Quantity)),
        (Hint(PosHotkey.QuantityUp), label(PosHotkey.QuantityUp)),
        (Hint(PosHotkey.QuantityDown), label(PosHotkey.QuantityDown)),
        (Hint(PosHotkey.Remove), label(PosHotkey.Remove)),
    ];

    /// <summary>The legend of the ticket's own keys.</summary>
    public static IReadOnlyList<(string Keys, string Label)> TicketLegendRows(PosHotkeysTexts t) =>
        [(TicketKeys["discount"][0], t.Discount), (string.Join(" / ", TicketKeys["moveLine"]), t.MoveLine)];
}
