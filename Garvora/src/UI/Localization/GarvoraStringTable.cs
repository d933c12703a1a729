using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Garvora.UI.Localization;

/// <summary>
/// A product's string catalogue, read from the resources of the assembly that owns it.
/// <para>
/// Catalogue format: one manifest resource per language, named <c>{baseName}.{code}.json</c>
/// (for example <c>DravaTra.App.Strings.PosAppStrings.ru.json</c>), each a flat JSON object
/// mapping key to text. An MSBuild <c>EmbeddedResource</c> with a <c>LogicalName</c> of that
/// form and <c>WithCulture="false"</c> (so MSBuild keeps the language files in the assembly instead
/// of moving them to satellite assemblies) is all it takes. Texts hold named placeholders (<c>{name}</c>) for <see cref="Format"/>
/// and numbered ones (<c>{0}</c>) for <see cref="FormatPositional"/>.
/// </para>
/// A key missing in a language falls back to English (<see cref="GarvoraLanguage.Fallback"/>), and
/// a key missing there too is shown as the key itself, so a gap is visible but never throws.
/// </summary>
public sealed class GarvoraStringTable
{
    private static readonly IReadOnlyDictionary<string, string> None = new Dictionary<string, string>();
    private readonly Assembly _assembly;
    private readonly string _baseName;
    private readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _languages = new();

    public GarvoraStringTable(Assembly assembly, string baseName, string product)
    {
        _assembly = assembly;
        _baseName = baseName;
        Product = product;
    }

    /// <summary>The product this catalogue belongs to ("pos"); one table per product is registered.</summary>
    public string Product { get; }

    /// <summary>Text of <paramref name="key"/> in the current UI language.</summary>
    public string this[string key] => Get(key);

    /// <summary>Text of <paramref name="key"/> in the current UI language.</summary>
    public string Get(string key) => Get(key, GarvoraLanguage.Current);

    /// <summary>Text of <paramref name="key"/> in <paramref name="language"/> (any locale form), falling back to English, then to the key.</summary>
    public string Get(string key, string? language) => Find(key, language) ?? key;

    /// <summary>The text, or null when neither the language nor English has the key.</summary>
    public string? Find(string key, string? language)
    {
        var lang = GarvoraLanguage.Key(language);
        if (lang.Length > 0 && Catalogue(lang).TryGetValue(key, out var text)) return text;
        return Catalogue(GarvoraLanguage.Fallback).TryGetValue(key, out text) ? text : null;
    }

    /// <summary>Text with each <c>{name}</c> replaced by its argument, written in the UI culture.</summary>
    public string Format(string key, params (string Name, object Value)[] args) => Fill(Get(key), args);

    /// <summary>Text with <c>{0}</c>, <c>{1}</c>… replaced by the arguments in order.</summary>
    public string FormatPositional(string key, params object[] args) =>
        Fill(Get(key), args.Select((a, i) => (i.ToString(CultureInfo.InvariantCulture), a)).ToArray());

    /// <summary>Replaces <c>{name}</c> tokens; an unknown token stays as written.</summary>
    public static string Fill(string text, params (string Name, object Value)[] args)
    {
        if (args.Length == 0 || !text.Contains('{')) return text;
        var culture = GarvoraLanguage.Culture;
        var sb = new StringBuilder(text.Length + 16);
        for (var i = 0; i < text.Length; i++)
        {
            var end = text[i] == '{' ? text.IndexOf('}', i + 1) : -1;
            var name = end > i ? text[(i + 1)..end] : null;
            var hit = name is null ? -1 : Array.FindIndex(args, a => a.Name == name);
            if (hit < 0) { sb.Append(text[i]); continue; }
            sb.Append(Convert.ToString(args[hit].Value, culture));
            i = end;
        }
        return sb.ToString();
    }

    private IReadOnlyDictionary<string, string> Catalogue(string lang) => _languages.GetOrAdd(lang, Load);

    private IReadOnlyDictionary<string, string> Load(string lang)
    {
        using var stream = _assembly.GetManifestResourceStream($"{_baseName}.{lang}.json");
        if (stream is null) return None;
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? None; }
        catch (JsonException) { return None; }
    }
}
