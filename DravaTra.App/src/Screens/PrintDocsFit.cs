using System;
using DravaTra.App.Session;

namespace DravaTra.App.Screens;

/// Fit decisions for the print-docs sheet: the window width chooses the layout,
/// the window height bounds the sheet and picks the compact presentation.
internal static class PrintDocsFit
{
    /// The narrowest window that still gets the two-column layout.
    public const double DuoMinWindow = 720d;

    /// The preferred minimum height of the sheet.
    public const double SheetMinHeight = 560d;

    /// The vertical space the window keeps outside the sheet.
    public const double WindowMargin = 48d;

    /// The window height below which the compact presentation is used.
    public const double CompactBelow = 600d;

    /// The layout for a measured window: the model's choice, except that Duo
    /// falls back to Steps on a window narrower than DuoMinWindow.
    public static PrintDocsLayout Layout(double windowWidth)
    {
        PrintDocsLayout All = PosPrintDocsModel.LayoutFor(windowWidth);
        // For example, a 700-wide window that the model gives Duo gets Steps instead.
        return All == PrintDocsLayout.Duo && windowWidth < DuoMinWindow
            ? PrintDocsLayout.Steps
            : All;
    }

    /// The minimum and maximum sheet height for a measured window — an unknown height
    /// (0) asks for the preferred minimum and no maximum.
    public static (double Min, double Max) Height(double windowHeight) =>
        windowHeight <= 0
            ? (SheetMinHeight, double.PositiveInfinity)
            : (Math.Min(SheetMinHeight, Math.Max(160, windowHeight - WindowMargin)),
                Math.Max(160, windowHeight - WindowMargin));

    /// Whether the window is short enough to need the compact host presentation.
    public static bool Compact(double windowHeight) => windowHeight > 0 && windowHeight < CompactBelow;
}

/// The print-docs sheet's own words in English, Russian and Georgian; any other
/// locale falls back to English.
internal sealed class PrintDocsFitWords
{
    private readonly string _l;
    /// <summary>
    /// Only "en", "ru" or "ka" is ever stored, so P never needs another case.
    /// </summary>
    public PrintDocsFitWords(string locale) => _l = Lang(locale);

    private static string Lang(string? l)
    {
        // A null or empty locale counts as English, and case is ignored.
        l = string.IsNullOrEmpty(l) ? "en" : l!.ToLowerInvariant();
        // Anything longer than two letters keeps its first two, so "ru-RU" becomes "ru" and
        // "ka-GE" becomes "ka".
        if (l.Length > 2) l = l[..2];
        // Every other language falls back to English.
        return l is "ru" or "ka" ? l : "en";
    }

    private string P(string en, string ru, string ka) => _l switch { "ru" => ru, "ka" => ka, _ => en };

    public string PreviewOpen => P("👁 Preview", "👁 Предпросмотр", "👁 წინასწარი ნახვა");
    public string PreviewBack => P("✎ Settings", "✎ Настройки", "✎ პარამეტრები");
    public string SaveKey => P("Save (Ctrl+S)", "Сохранить (Ctrl+S)", "შენახვა (Ctrl+S)");
    public string TestKey => P("Test print (Ctrl+P)", "Тестовая печать (Ctrl+P)", "საცდელი ბეჭდვა (Ctrl+P)");
}
