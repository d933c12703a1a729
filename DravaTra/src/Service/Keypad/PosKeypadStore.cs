namespace DravaTra.Service.Keypad;

/// <summary>This register's keypad bindings in <c>keypad-bindings.json</c> (the binding file format of <see cref="PosKeypad"/>).</summary>
public sealed class PosKeypadStore(string path)
{
    /// <summary>The saved bindings; none when the file is missing or unreadable.</summary>
    public IReadOnlyList<KeypadBinding> Load()
    {
        try { return File.Exists(path) ? PosKeypad.Parse(File.ReadAllText(path)) : []; }
        catch (Exception e) when (e is System.Text.Json.JsonException or IOException or UnauthorizedAccessException) { return []; }
    }

    /// <summary>Replaces the saved bindings; false when the file could not be written.</summary>
    public bool Save(IReadOnlyList<KeypadBinding> list)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, PosKeypad.ToFile(list, DateTimeOffset.UtcNow));
            File.Move(tmp, path, overwrite: true);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return false; }
    }
}
