namespace DravaTra.App.Screens.Components;

/// <summary>The window look the POS dialogs share.</summary>
public static class PosWindowChrome
{
    /// <summary>Text tone → the theme brush a dialog colours that text with.</summary>
    public static IReadOnlyDictionary<string, string> Tones { get; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["danger"] = "Pos.DangerText",
        ["warning"] = "Pos.WarningText",
        ["muted"] = "Pos.TextSecondary",
    };
}
