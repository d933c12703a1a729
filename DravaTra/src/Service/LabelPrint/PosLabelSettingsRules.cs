using System.Globalization;
using Garvora.Print.Label;

namespace DravaTra.Service.LabelPrint;

/// <summary>Rules of the label settings: picking a kind or a size, how many labels fit a sheet, and what changed since the last print.</summary>
public static class PosLabelSettingsRules
{
    /// <summary>The whole number typed, held between <paramref name="min"/> and <paramref name="max"/>; anything else is <paramref name="min"/>.</summary>
    public static int ClampInt(string? text, int min, int max) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? Math.Clamp(n, min, max) : min;

    /// <summary>
    /// The settings for a template (a promo tag is the price template with <paramref name="promo"/>); a new promo tag
    /// without its own text gets <paramref name="promoPlaceholder"/>.
    /// </summary>
    public static PosLabelSettings ChooseKind(PosLabelSettings s, LabelTemplate template, bool promo, string promoPlaceholder)
    {
        var isPromo = promo && template == LabelTemplate.Price;
        return s with
        {
            Template = template,
            PriceTag = s.PriceTag with
            {
                Promo = isPromo,
                PromoText = isPromo && string.IsNullOrWhiteSpace(s.PriceTag.PromoText) ? promoPlaceholder : s.PriceTag.PromoText,
            },
        };
    }

    /// <summary>
    /// The settings at a preset size: a sheet preset sets the sheet output and its grid, a roll preset the thermal output;
    /// <c>custom</c> keeps the size as it is for editing. An unknown id changes nothing.
    /// </summary>
    public static PosLabelSettings ChooseSize(PosLabelSettings s, string presetId)
    {
        if (presetId == "custom") return s with { SizePreset = "custom" };
        if (PosLabelPresets.PriceTag.FirstOrDefault(p => p.Id == presetId) is { } sheet)
            return s with { SizePreset = sheet.Id, Output = LabelOutput.Sheet, WidthMm = sheet.WidthMm, HeightMm = sheet.HeightMm, Cols = sheet.Cols, Rows = sheet.Rows };
        if (PosLabelPresets.Roll.FirstOrDefault(p => p.Id == presetId) is { } roll)
            return s with { SizePreset = roll.Id, Output = LabelOutput.Thermal, WidthMm = roll.WidthMm, HeightMm = roll.HeightMm, Cols = 1, Rows = 1 };
        return s;
    }

    /// <summary>The page's size in mm (A4 or Letter).</summary>
    public static (double W, double H) Page(string pageSize) => pageSize == "Letter" ? (215.9, 279.4) : (210, 297);

    /// <summary>
    /// The columns and rows of labels that fit the page within its margins and gutters, no more than the grid asks, and
    /// their product; one for a thermal roll.
    /// </summary>
    public static (int Cols, int Rows, int Total) SheetCapacity(PosLabelSettings s)
    {
        if (s.Output == LabelOutput.Thermal) return (1, 1, 1);
        var (w, h) = Page(s.PageSize);
        static int Fit(double page, double margin, double gutter, double size) =>
            size <= 0 ? 0 : Math.Max(0, (int)Math.Floor((page - 2 * margin + gutter + 1e-6) / (size + gutter)));
        var cols = Math.Min(s.Cols, Fit(w, s.MarginMm, s.GutterMm, s.WidthMm));
        var rows = Math.Min(s.Rows, Fit(h, s.MarginMm, s.GutterMm, s.HeightMm));
        return (cols, rows, cols * rows);
    }

    /// <summary>The products whose value differs from the one last printed (all with a value when nothing was printed); products without a value are left out.</summary>
    public static IReadOnlySet<string> ChangedSincePrint(IEnumerable<KeyValuePair<string, double?>> now, IReadOnlyDictionary<string, double>? printed) =>
        now.Where(kv => kv.Value is { } v && (printed is null || !printed.TryGetValue(kv.Key, out var was) || Math.Abs(was - v) > 0.005))
            .Select(kv => kv.Key).ToHashSet(StringComparer.Ordinal);

    /// <summary>The printed values with this print's merged into its scope.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyDictionary<string, double>> MarkPrinted(
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, double>>? printed, string scope, IReadOnlyDictionary<string, double> values)
    {
        var all = new Dictionary<string, IReadOnlyDictionary<string, double>>(printed ?? new Dictionary<string, IReadOnlyDictionary<string, double>>(), StringComparer.Ordinal);
        var mine = new Dictionary<string, double>(all.GetValueOrDefault(scope) ?? new Dictionary<string, double>(), StringComparer.Ordinal);
        foreach (var (id, v) in values) mine[id] = v;
        all[scope] = mine;
        return all;
    }
}
