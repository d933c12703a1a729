namespace Garvora.UI.Theme;

/// <summary>Whether the till follows the site's theme or keeps its own.</summary>
public enum PosThemeMode
{
    Site,
    Own,
}

/// <summary>The till's theme choice: follow the site, or its own theme id.</summary>
public sealed record PosDeviceTheme(PosThemeMode Mode, string? OwnId);
