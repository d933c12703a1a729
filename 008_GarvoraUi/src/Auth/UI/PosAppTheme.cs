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
/// larger scale, both kept in <c>pos-theme.json</c> under the data root, and touch sizing. The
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

    /// <summary>The site's theme: the palette the app installs.</summary>
    public DravaTraTheme SiteTheme => DravaTraThemes.Resolve(GarvoraPalette.Dark, "dark");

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
