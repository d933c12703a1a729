/*
 * Checks that UiPreferencesStore reads a missing or unreadable file as the given defaults and
 * reads back what it saved. It also checks that persisting the language through GarvoraLanguage
 * keeps the theme and density already stored.
 */
using Garvora.UI.Localization;
using Garvora.UI.Preferences;

namespace DravaTra.Tests.UI;

// This class and StringTableTests set the process-wide GarvoraLanguage override, so they must not run side by side.
[Collection("garvora-language")]
public sealed class UiPreferencesStoreTests : IDisposable
{
    private static readonly UiPreferences Defaults = new(ThemeChoice.Dark, UiDensity.Comfortable, null);
    /// <summary>
    /// Each test instance gets its own temporary folder, removed in Dispose.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("uiprefs").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Each call makes a new store, so every Load reads from disk.
    /// </summary>
    private UiPreferencesStore Store() => new(Path.Combine(_root, "app", "ui-preferences.json"), Defaults);

    [Fact]
    public void Missing_file_reads_as_defaults_and_a_save_reads_back()
    {
        // The "app" folder does not exist yet, and the file still reads as the defaults.
        Assert.Equal(Defaults, Store().Load());
        Store().Save(new UiPreferences(ThemeChoice.Light, UiDensity.Large, "ru"));
        Assert.Equal(new UiPreferences(ThemeChoice.Light, UiDensity.Large, "ru"), Store().Load());
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("""{"theme":"purple","density":"large"}""")]
    [InlineData("null")]
    public void Corrupt_file_reads_as_defaults(string content)
    {
        Directory.CreateDirectory(Path.Combine(_root, "app"));
        File.WriteAllText(Path.Combine(_root, "app", "ui-preferences.json"), content);
        Assert.Equal(Defaults, Store().Load());
    }

    [Fact]
    public void Language_persisted_the_way_the_app_wires_it_keeps_the_other_choices()
    {
        var store = Store();
        store.Save(new UiPreferences(ThemeChoice.System, UiDensity.Large, null));
        // This Persist hook rewrites only the language, as the app wires it.
        GarvoraLanguage.Persist = code => store.Save(store.Load() with { Language = code });
        try
        {
            GarvoraLanguage.Choose("ru");
            Assert.Equal(new UiPreferences(ThemeChoice.System, UiDensity.Large, "ru"), Store().Load());
        }
        finally
        {
            GarvoraLanguage.Persist = null;
            GarvoraLanguage.SetOverride(null);
        }
    }
}
