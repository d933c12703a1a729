using System.IO;
using System.Text.Json;
using System.Windows;
using Garvora.Auth.Social;
using Garvora.Core.Support;
using Garvora.UI.Preferences;
using Garvora.UI.Theme;

namespace Garvora.Auth.UI;

/// <summary>
/// The register window's look: the till's theme choice (follow the site or its own theme) and the
/// larger scale, both kept in <c>pos-theme.json</c> under the data root, touch sizing, and the location's look (the
/// site's theme, the tiles' radius). The
/// window gets its own design tokens built for the current theme, scale and touch, rebuilt when any
/// of them changes.
/// </summary>
public sealed class PosAppTheme
{
    private readonly string _path;
    private readonly ICoreLog _log;
    private Window? _window;
    private ResourceDictionary? _tokens;
    private bool _touch;
    private string? _site;

    public PosAppTheme(string root, ICoreLog log)
    {
        _path = Path.Combine(root, "pos-theme.json");
        _log = log;
        try
        {
            if (File.Exists(_path) && JsonSerializer.Deserialize<Saved>(File.ReadAllText(_path)) is { } s)
                (Device, Large) = (s.Device ?? Device, s.Large);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            _log.Warn("theme", "pos-theme.json unread, defaults used", ex);
        }
    }

    /// <summary>The till's theme choice.</summary>
    public PosDeviceTheme Device { get; private set; } = new(PosThemeMode.Site, null);

    /// <summary>The site's theme: the one the location's view names, else the dark palette.</summary>
    public DravaTraTheme SiteTheme => DravaTraThemes.Resolve(_site ?? GarvoraPalette.Dark, "dark");

    /// <summary>The corner radius of the menu tiles (device-independent pixels); null: the theme's own.</summary>
    public double? TileRadius { get; private set; }

    /// <summary>Touch sizing (larger targets).</summary>
    public bool Touch
    {
        get => _touch;
        set
        {
            if (_touch == value) return;
            _touch = value;
            Refresh();
        }
    }

    /// <summary>The larger scale.</summary>
    public bool Large { get; private set; }

    /// <summary>Makes the chosen theme the active one: the own theme when chosen and known, else the site's.</summary>
    public void Apply() =>
        PosTheme.Set(Device.Mode == PosThemeMode.Own && DravaTraThemes.ById(Device.OwnId) is { } own ? own : SiteTheme);

    /// <summary>Gives <paramref name="window"/> the tokens and keeps them in step with the active theme.</summary>
    public void Attach(Window window)
    {
        _window = window;
        PosTheme.Changed += (_, _) => window.Dispatcher.BeginInvoke(Refresh);
        Refresh();
    }

    public void SetLarge(bool large)
    {
        if (Large == large) return;
        Large = large;
        Save();
        Refresh();
    }

    /// <summary>The location's look: the larger scale (kept, as <see cref="SetLarge"/>) and the tiles' corner radius.</summary>
    public void SetLook(bool large, double? tileRadius)
    {
        if (Large == large && TileRadius == tileRadius) return;
        if (Large != large) { Large = large; Save(); }
        TileRadius = tileRadius;
        Refresh();
    }

    /// <summary>The theme the site (the location's view) names; applied at once while the till follows the site.</summary>
    public void SetSite(string? themeId)
    {
        if (_site == themeId) return;
        _site = themeId;
        if (Device.Mode == PosThemeMode.Site) Apply();
    }

    public void SetDevice(PosDeviceTheme device)
    {
        Device = device;
        Save();
        Apply();
    }

    private void Refresh()
    {
        if (_window is null) return;
        var next = ThemeResources.Build(PosTheme.Current, Large ? UiDensity.Large : UiDensity.Comfortable, _touch);
        // The tile style is derived with the location's radius on top, so every menu tile follows it.
        if (TileRadius is { } radius && next["Pos.Button.Tile"] is Style tile)
            next["Pos.Button.Tile"] = new Style(tile.TargetType, tile) { Setters = { new Setter(PosVisual.CornerRadiusProperty, new CornerRadius(radius)) } };
        var merged = _window.Resources.MergedDictionaries;
        var at = _tokens is null ? -1 : merged.IndexOf(_tokens);
        if (at >= 0) merged[at] = next;
        else merged.Add(next);
        _tokens = next;
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(new Saved(Device, Large)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Warn("theme", "pos-theme.json not saved", ex);
        }
    }

    private sealed record Saved(PosDeviceTheme? Device, bool Large);
}
