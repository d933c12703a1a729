using System.Globalization;
using Garvora.Orders.Taking;

namespace DravaTra.Catalog;

/// <summary>The menu panel's row above the catalogue (search, clock) and the search's hint.</summary>
public static class TakingMenuPanel
{
    /// <summary>The blocks the panel row can hold.</summary>
    public static readonly IReadOnlyList<string> Blocks = ["search", "clock"];

    /// <summary>The clock's refresh.</summary>
    public static readonly TimeSpan ClockTick = TimeSpan.FromSeconds(15);

    /// <summary>How long the "added" hint stays after an item was added from the search.</summary>
    public static readonly TimeSpan AddedFor = TimeSpan.FromSeconds(4);

    public enum HintTone { Muted, Success, Warning }

    /// <summary>The search hint's text and tone.</summary>
    public sealed record Hint(string Text, HintTone Tone);

    /// <summary>The last item added from the ticket: its name, the line, and when.</summary>
    public sealed record LastAdded(string Name, string LineId, DateTime At);

    /// <summary>The blocks the layout places in the menu's panel zone (<c>menuPanel</c>), in its order.</summary>
    public static IReadOnlyList<string> Row(PosViewSettings view, PosScreenView screen) =>
        [.. screen.Ids("menuPanel").Where(Blocks.Contains)];

    /// <summary>Whether the search box stands in the panel row rather than over the catalogue.</summary>
    public static bool SearchField(PosViewSettings view, PosScreenView screen) => Row(view, screen).Contains("search");

    /// <summary>Whether a menu block shows: laid on the screen, or (without a layout) by the catalogue's default.</summary>
    public static bool Shows(PosViewSettings view, PosScreenView screen, string block) =>
        screen.Shows(block) && !(block == "categoryStrip" && view.CategoryNav == PosCategoryNavMode.Tree);

    /// <summary>The search placeholder: what a shop or a restaurant looks for, in the language.</summary>
    public static string Placeholder(string? locale, string? businessType, PosViewSettings view)
    {
        var ru = Garvora.UI.Localization.GarvoraLanguage.Key(locale) == "ru";
        var shop = businessType is "retail" or "shop";
        var codes = view.ShowCodeNumpad;
        return (ru, shop) switch
        {
            (true, true) => codes ? "Товар, код или штрихкод" : "Товар или штрихкод",
            (true, false) => codes ? "Блюдо или код" : "Поиск по меню",
            (false, true) => codes ? "Product, code or barcode" : "Product or barcode",
            _ => codes ? "Dish or code" : "Search the menu",
        };
    }

    /// <summary>The clock as the panel shows it (hours and minutes).</summary>
    public static string ClockText(DateTime now) => now.ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>The line the ticket gained since <paramref name="before"/> (a new line, or one whose quantity grew): its name and id; null when none.</summary>
    public static (string, string)? Added(IReadOnlyList<TicketLine> before, IReadOnlyList<TicketLine> now)
    {
        var was = before.ToDictionary(l => l.LineId, l => l.Quantity, StringComparer.Ordinal);
        for (var i = now.Count - 1; i >= 0; i--)
        {
            var l = now[i];
            if (!was.TryGetValue(l.LineId, out var q) || l.Quantity > q) return (l.Name, l.LineId);
        }
        return null;
    }

    /// <summary>
    /// The hint under the search: "added" for a few seconds after an add, nothing for an empty query, a warning when
    /// nothing matches, else what Enter adds (with the count when several match).
    /// </summary>
    public static Hint? SearchHint(PosCatalogSearchTexts texts, string? query, int matches, string? pick, LastAdded? added, DateTime now)
    {
        if (added is { } a && now - a.At < AddedFor && now >= a.At)
            return new Hint(texts.Added.Replace("{name}", a.Name, StringComparison.Ordinal), HintTone.Success);
        var q = (query ?? "").Trim();
        if (q.Length == 0) return null;
        if (matches == 0) return new Hint(texts.NothingFound.Replace("{q}", q, StringComparison.Ordinal), HintTone.Warning);
        if (pick is null) return null;
        var text = matches == 1 ? texts.EnterAdds : texts.Found.Replace("{n}", matches.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
        return new Hint(text.Replace("{name}", pick, StringComparison.Ordinal), HintTone.Muted);
    }
}
