/*
 * Checks GarvoraStringTable lookups over catalogues embedded in this assembly. A lookup tries the
 * region-trimmed language, then English, then the key itself. The tests also cover named and
 * positional formatting in the process-wide override language, a registered table taking
 * precedence over library texts, and GarvoraLanguage.Choose normalising and persisting the code.
 * The collection attribute keeps this class from running beside others that change the same static
 * language state.
 */
using Garvora.UI.Localization;
using Garvora.UI.Strings;

namespace DravaTra.Tests.UI;

/// <summary>The string table over a catalogue embedded in this assembly (Catalog.en.json, Catalog.ru.json).</summary>
[Collection("garvora-language")]
public sealed class StringTableTests : IDisposable
{
    private static readonly GarvoraStringTable Table = new(typeof(StringTableTests).Assembly, "DravaTra.Tests.UI.Catalog", "tests");

    /// <summary>
    /// Clears the override after each test so the language does not leak.
    /// </summary>
    public void Dispose() => GarvoraLanguage.SetOverride(null);

    [Fact]
    public void Looks_up_by_language_then_english_then_the_key()
    {
        // "ru-RU" is trimmed to "ru" before lookup.
        Assert.Equal("Привет, {name}!", Table.Get("Hello", "ru-RU"));
        Assert.Equal("English only", Table.Get("OnlyEn", "ru"));
        Assert.Equal("English only", Table.Get("OnlyEn", "ka"));
        // A key that no catalogue has comes back as itself from Get, but Find gives null.
        Assert.Equal("Missing", Table.Get("Missing", "ru"));
        Assert.Null(Table.Find("Missing", "en"));
    }

    [Fact]
    public void Fills_named_and_positional_placeholders_in_the_override_language()
    {
        GarvoraLanguage.SetOverride("ru");
        Assert.Equal("ru", GarvoraLanguage.Current);
        Assert.Equal("Привет, Анна!", Table.Format("Hello", ("name", "Анна")));
        Assert.Equal("3 шт., осталось 1", Table.FormatPositional("Items", 3, 1));
        // An unknown token stays as written.
        Assert.Equal("Привет, {name}!", Table.Format("Hello", ("who", "x")));
        // An unknown code such as "xx" leaves no override set.
        GarvoraLanguage.SetOverride("xx");
        Assert.Null(GarvoraLanguage.Override);
        Assert.Equal("Hello, Ann!", Table.Get("Hello", "en").Replace("{name}", "Ann"));
    }

    [Fact]
    public void Registered_table_words_library_texts_before_the_own_catalogue()
    {
        GarvoraLanguage.SetOverride("en");
        Assert.Equal("Cancel", UiStrings.Cancel);
        // Once registered, the table supplies "Ok" as "Fine". "Cancel", which the table lacks,
        // keeps the library text.
        GarvoraStrings.Register(Table);
        Assert.Equal("Fine", UiStrings.Ok);
        Assert.Equal("Cancel", UiStrings.Cancel);
        GarvoraLanguage.SetOverride("ru");
        Assert.Equal("Отмена", UiStrings.Cancel);
        Assert.Equal("Сейчас: Тёмная", PosThemeStrings.For("ru").Now(PosThemeStrings.For("ru").Name("dark", "Dark")));
    }

    [Fact]
    public void Choose_saves_through_persist_and_raises_changed()
    {
        string? saved = "unset";
        var changes = 0;
        EventHandler count = (_, _) => changes++;
        GarvoraLanguage.Persist = code => saved = code;
        GarvoraLanguage.Changed += count;
        try
        {
            GarvoraLanguage.Choose("KA-ge");
            Assert.Equal("ka", saved);
            Assert.Equal("ქართული", GarvoraLanguage.CurrentInfo.Name);
            // Choosing the language already current raises Changed no second time.
            GarvoraLanguage.Choose("ka");
            Assert.Equal(1, changes);
            Assert.Equal("", GarvoraLanguage.Key(null));
            Assert.Equal("pt", GarvoraLanguage.Key("pt_BR"));
        }
        finally
        {
            // The static hooks are restored even if an assert fails.
            GarvoraLanguage.Changed -= count;
            GarvoraLanguage.Persist = null;
        }
    }
}
