namespace Garvora.UI.Preferences;

/// <summary>Colour scheme of the UI; the order is the order of the picker.</summary>
public enum ThemeChoice
{
    System,
    Light,
    Dark,
}

/// <summary>Size of the UI; the order is the order of the picker.</summary>
public enum UiDensity
{
    Comfortable,
    Large,
}

/// <summary>The device's saved UI preferences; a null language follows the system.</summary>
public sealed record UiPreferences(ThemeChoice Theme, UiDensity Density, string? Language);
