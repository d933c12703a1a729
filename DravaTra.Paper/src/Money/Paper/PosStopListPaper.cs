/*
 * Turns stop-list data into a kitchen document: a heading in Russian or English (picked by the
 * "ru" language prefix), the location, the print time in the location's zone, a row with no text,
 * then each stopped item under its parent's name. Missing paper settings fall back to
 * KitchenPaperSettings.None, which then sets the large font, copies and rotation.
 */
using System.Globalization;
using Garvora.Core.Support;
using Garvora.Orders.KitchenPaper;

namespace DravaTra.Money.Paper;

/// <summary>The kitchen stop list: the menu items stopped now, grouped by their category.</summary>
public static class PosStopListPaper
{
    public const int Width = 42;

    public static KitchenDocument Build(StopListData d)
    {
        var ru = d.Lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase);
        var paper = d.Paper ?? KitchenPaperSettings.None;
        // If At does not parse, the raw text is printed as it stands.
        var at = DateTimeOffset.TryParse(d.At, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t)
            ? ShiftPaper.InZone(t, d.TimeZone).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture) : d.At;
        var rows = new List<KitchenDocument.Row> { new(ru ? "СТОП-ЛИСТ" : "STOP LIST", Bold: true, Big: true, Center: true) };
        if (!string.IsNullOrWhiteSpace(d.LocationName)) rows.Add(new(d.LocationName, Center: true));
        rows.Add(new(at, Center: true));
        rows.Add(new(null));
        if (d.Items.Count == 0) rows.Add(new(ru ? "Ничего не остановлено" : "Nothing is stopped", Center: true));
        // Items without a parent share the "" group, which gets no heading line.
        foreach (var g in d.Items.GroupBy(i => i.Parent ?? ""))
        {
            if (g.Key.Length > 0) rows.Add(new(g.Key, Bold: true));
            foreach (var i in g) rows.Add(new("  ✕ " + i.Name, Big: paper.LargeFont));
        }
        // Copies is clamped, so a zero or negative setting still prints one copy.
        return new KitchenDocument("kitchen.stoplist", Width, null, Math.Max(1, paper.Copies), rows) { Rotate = paper.Rotate };
    }
}
