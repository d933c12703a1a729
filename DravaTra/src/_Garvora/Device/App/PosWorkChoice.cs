using DravaTra.Catalog;
using Garvora.Core.Cache;

namespace Garvora.Device.App;

/// <summary>
/// This register's work mode over the site's: keyboard shortcuts, which events sound, and the
/// auto-lock minutes, each the register's own choice or the site's value.
/// </summary>
public sealed class PosWorkChoice
{
    private PosWorkChoice(PosViewSettings.WorkSettings site, PosChoice<bool> keys, PosChoice<PosFeedbackSound> sound, PosChoice<int> autoLock)
    {
        Site = site;
        KeyboardShortcuts = keys;
        Sound = sound;
        AutoLockMinutes = autoLock;
    }

    /// <summary>The site's work settings (the defaults when the site has none).</summary>
    public PosViewSettings.WorkSettings Site { get; }

    public PosChoice<bool> KeyboardShortcuts { get; }

    public PosChoice<PosFeedbackSound> Sound { get; }

    /// <summary>Minutes of idleness before the till locks (0 never), within 0–120.</summary>
    public PosChoice<int> AutoLockMinutes { get; }

    public static PosWorkChoice Resolve(PosViewSettings.WorkSettings? site, bool? keys, PosFeedbackSound? sound, int? autoLockMinutes)
    {
        var s = site ?? PosViewSettings.WorkSettings.Default;
        var origin = site is null ? PosValueOrigin.None : PosValueOrigin.Device;
        return new PosWorkChoice(s,
            PosChoice<bool>.Of(s.KeyboardShortcuts, keys, origin),
            PosChoice<PosFeedbackSound>.Of(s.Sound, sound, origin),
            PosChoice<int>.Of(Math.Clamp(s.AutoLockMinutes, 0, 120), autoLockMinutes is { } m ? Math.Clamp(m, 0, 120) : null, origin));
    }

    /// <summary>Whether an event may sound: everything with scans on, only errors with errors on, nothing when off.</summary>
    public bool SoundAllowed(bool isError) => Sound.Value switch
    {
        PosFeedbackSound.Scans => true,
        PosFeedbackSound.Errors => isError,
        _ => false,
    };
}
