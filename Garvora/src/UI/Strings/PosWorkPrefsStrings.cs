/*
 * Gives the work-preference labels in one language fixed at creation, and each property reads its
 * key from Garvora's own catalogue when it is accessed.
 */
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of the till's work preferences (hotkeys, sound, auto-lock) in one language.</summary>
public sealed class PosWorkPrefsStrings
{
    private readonly string _lang;
    private PosWorkPrefsStrings(string lang) => _lang = lang;

    public static PosWorkPrefsStrings For(string lang) => new(lang);

    /// <summary>
    /// An app's registered table cannot reword these texts. The catalogue normalizes the language,
    /// so "ru-RU" and "ru" read the same texts. An unknown code, or a gap, gives the English text,
    /// then the key.
    /// </summary>
    private string T(string key) => GarvoraStrings.Own.Get(key, _lang);

    public string Hotkeys => T("PosWorkHotkeys");
    public string On => T("PosWorkOn");
    public string Off => T("PosWorkOff");
    public string Sound => T("PosWorkSound");
    public string SoundScans => T("PosWorkSoundScans");
    public string SoundErrors => T("PosWorkSoundErrors");
    public string NoVibration => T("PosWorkNoVibration");
    public string AutoLock => T("PosWorkAutoLock");
    public string AutoNextOn => T("PosWorkAutoNextOn");
    public string AutoNextOff => T("PosWorkAutoNextOff");

    /// <summary>«{n} min», or the «never» text for 0.</summary>
    public string MinutesOf(int minutes) => minutes <= 0
        ? T("PosWorkAutoLockNever")
        : GarvoraStringTable.Fill(T("PosWorkMinutes"), [("n", minutes)]);
}
