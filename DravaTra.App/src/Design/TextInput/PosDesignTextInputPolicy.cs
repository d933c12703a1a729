using DravaTra.Design.Keyboard;
using Garvora.UI.Input;

namespace DravaTra.App.Design.TextInput;

/// <summary>
/// Which keyboard a design text field gets and its limits. A touch brings an on-screen keyboard: the numeric
/// pad for digits, otherwise Windows' touch keyboard, or the built-in one where that cannot show (a locked
/// or kiosk window, none installed). A mouse click or keyboard focus means a physical keyboard is at hand,
/// so none opens, unless the built-in keyboard is forced.
/// </summary>
public static class PosDesignTextInputPolicy
{
    /// <summary>Key height on a tall window.</summary>
    private const double KeyMax = 56;

    /// <summary>Key height below which keys are no longer safe to hit.</summary>
    private const double KeyMin = 36;

    /// <summary>Share of the window the built-in keyboard may cover.</summary>
    private const double KeyboardShare = 0.45;

    /// <summary>Title row and margins of the built-in keyboard.</summary>
    private const double KeyboardChrome = 48;

    /// <summary>Rows of the tallest layout (digits, three letter rows, space row).</summary>
    private const int KeyboardRows = 5;

    /// <summary>
    /// Key height for a window <paramref name="windowHeight"/> high: the keyboard stays within 45 % of it,
    /// keys 36 to 56 high. A 1080 window gets 56, a 600 one 44.4, anything under 507 gets 36.
    /// </summary>
    public static double KeyHeight(double windowHeight) =>
        Math.Clamp((windowHeight * KeyboardShare - KeyboardChrome) / KeyboardRows, KeyMin, KeyMax);

    /// <summary>
    /// The longest text a field of this kind takes, in UTF-16 units: a label fits the 16 code points a button
    /// shows with room for emoji, a register name the 40 of a device profile, a number the numpad's 14.
    /// </summary>
    public static int MaxLength(PosDesignFieldKind kind) => kind switch
    {
        PosDesignFieldKind.Numeric => 14,
        PosDesignFieldKind.DisplayLabel => 32,
        PosDesignFieldKind.Label => 32,
        PosDesignFieldKind.Register => 40,
        PosDesignFieldKind.Names => 64,
        _ => 120,
    };

    /// <summary>Names and labels start with a capital letter, so the built-in keyboard opens shifted for them; searches do not.</summary>
    public static bool CapitalStart(PosDesignFieldKind kind) =>
        kind is PosDesignFieldKind.Register or PosDesignFieldKind.Label or PosDesignFieldKind.DisplayLabel;

    /// <summary>The keyboard for a field of <paramref name="kind"/> focused by <paramref name="trigger"/> on this machine, with the reason logged.</summary>
    public static PosTextInputDecision Decide(PosDesignFieldKind kind, PosFocusTrigger trigger, PosKbEnvironment env)
    {
        if (env.Forced) return new(kind == PosDesignFieldKind.Numeric ? PosTextInputMode.Numpad : PosTextInputMode.Register, "forced");
        if (!env.Touch) return new(PosTextInputMode.None, "no-touch");
        if (trigger != PosFocusTrigger.Touch) return new(PosTextInputMode.None, trigger == PosFocusTrigger.Mouse ? "mouse" : "keyboard");
        if (kind == PosDesignFieldKind.Numeric) return new(PosTextInputMode.Numpad, "numeric");
        if (env.Locked) return new(PosTextInputMode.Register, "locked");
        if (env.Kiosk) return new(PosTextInputMode.Register, "kiosk");
        if (!env.SystemKeyboard) return new(PosTextInputMode.Register, "no-system-keyboard");
        return new(PosTextInputMode.System, "touch");
    }

    /// <summary>Windows' touch keyboard did not open: the built-in one takes over.</summary>
    public static PosTextInputDecision AfterSystemFailure() => new(PosTextInputMode.Register, "system-failed");
}
