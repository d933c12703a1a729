namespace DravaTra.Data;

/// <summary>
/// The last registers document of each location, kept under the account's data folder
/// (<c>registers/{location}.json</c>) so the "out of service" screen holds without a network. No
/// folder (nobody signed in): nothing is kept.
/// </summary>
public sealed class FilePosRegisterCache(Func<string?> accountDir)
{
    private string? PathOf(string locationId) =>
        accountDir() is { Length: > 0 } dir ? Path.Combine(dir, "registers", string.Concat(locationId.Where(c => char.IsLetterOrDigit(c) || c is '-' or '_')) + ".json") : null;

    /// <summary>The kept document; null when there is none.</summary>
    public string? Doc(string locationId) => PathOf(locationId) is { } p && File.Exists(p) ? File.ReadAllText(p) : null;

    public void Save(string locationId, string doc)
    {
        if (PathOf(locationId) is not { } p) return;
        Directory.CreateDirectory(Path.GetDirectoryName(p)!);
        var tmp = p + ".tmp";
        File.WriteAllText(tmp, doc);
        File.Move(tmp, p, overwrite: true);
    }
}
