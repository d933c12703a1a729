using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garvora.UI.Preferences;

/// <summary>
/// UI preferences kept in one JSON file. A missing, unreadable or corrupt file reads as the
/// defaults; a save replaces the file whole, so a crash mid-save leaves the old file intact.
/// </summary>
public sealed class UiPreferencesStore
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
    };

    private readonly string _path;
    private readonly UiPreferences _defaults;
    private readonly object _gate = new();

    public UiPreferencesStore(string path, UiPreferences defaults)
    {
        _path = path;
        _defaults = defaults;
    }

    /// <summary>The saved preferences, or the defaults when there are none that can be read.</summary>
    public UiPreferences Load()
    {
        lock (_gate)
        {
            try
            {
                if (!File.Exists(_path)) return _defaults;
                var read = JsonSerializer.Deserialize<UiPreferences>(File.ReadAllText(_path), Json);
                return read is null || !Enum.IsDefined(read.Theme) || !Enum.IsDefined(read.Density) ? _defaults : read;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
            {
                return _defaults;
            }
        }
    }

    /// <summary>Writes the preferences (temporary file, then replace).</summary>
    public void Save(UiPreferences prefs)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(prefs, Json));
            File.Move(temp, _path, true);
        }
    }
}
