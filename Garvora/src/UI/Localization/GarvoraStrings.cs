namespace Garvora.UI.Localization;

/// <summary>
/// The registered string tables of the running app, searched by key. Library screens read their
/// texts here, so an app's catalogue can word them; Garvora's own catalogue answers last.
/// </summary>
public static class GarvoraStrings
{
    private static readonly object Gate = new();
    private static GarvoraStringTable[] _tables = [];

    /// <summary>Garvora's own catalogue (<c>Garvora.UI.Strings.GarvoraUi.{code}.json</c> in this assembly).</summary>
    public static readonly GarvoraStringTable Own =
        new(typeof(GarvoraStrings).Assembly, "Garvora.UI.Strings.GarvoraUi", "garvora");

    /// <summary>Adds a table, replacing an earlier one of the same product.</summary>
    public static void Register(GarvoraStringTable table)
    {
        lock (Gate)
        {
            _tables = [table, .. _tables.Where(t => t.Product != table.Product)];
        }
    }

    /// <summary>Text of <paramref name="key"/> in the current language: the newest table that has it, else Garvora's own, else the key.</summary>
    public static string Get(string key)
    {
        var lang = GarvoraLanguage.Current;
        foreach (var t in _tables)
        {
            if (t.Find(key, lang) is { } text) return text;
        }
        return Own.Get(key, lang);
    }

    /// <summary><see cref="Get"/> with <c>{name}</c> placeholders filled.</summary>
    public static string Format(string key, params (string Name, object Value)[] args) =>
        GarvoraStringTable.Fill(Get(key), args);
}
