/*
 * Checks which keyboard PosDesignTextInputPolicy picks for a design text field. The choice depends
 * on the field kind, what focused it, and the register's environment. The test also checks how
 * tall keys are for a given window height, and what follows a failed system keyboard.
 */
using DravaTra.App.Design.TextInput;
using DravaTra.Design.Keyboard;
using Garvora.UI.Input;

namespace DravaTra.Tests.Design;

/// <summary>Which keyboard a design text field gets (the built-in register keyboard).</summary>
public sealed class TextInputPolicyTests
{
    /// <summary>
    /// The flags are, in order: touch screen, system keyboard present, window locked, kiosk, and
    /// register keyboard forced.
    /// </summary>
    private static PosKbEnvironment Env(bool touch = true, bool system = true, bool locked = false, bool kiosk = false, bool forced = false) =>
        new(touch, system, locked, kiosk, forced);

    [Fact]
    public void The_register_keyboard_switch_forces_the_built_in_keyboard_and_the_numpad_for_digits()
    {
        // With the switch forced, even a mouse-focused label gets the register keyboard, and a
        // numeric field gets the numpad, on a screen without touch.
        var env = Env(touch: false, forced: true);
        Assert.Equal(PosTextInputMode.Register, PosDesignTextInputPolicy.Decide(PosDesignFieldKind.Label, PosFocusTrigger.Mouse, env).Mode);
        Assert.Equal(PosTextInputMode.Numpad, PosDesignTextInputPolicy.Decide(PosDesignFieldKind.Numeric, PosFocusTrigger.Other, env).Mode);
    }

    /// <summary>
    /// Mouse focus opens no keyboard. Touch focus opens the system keyboard, unless the window is
    /// locked or no system keyboard exists, in which case the register keyboard opens.
    /// </summary>
    [Theory]
    [InlineData(PosFocusTrigger.Mouse, false, false, PosTextInputMode.None)]
    [InlineData(PosFocusTrigger.Touch, false, false, PosTextInputMode.System)]
    [InlineData(PosFocusTrigger.Touch, true, false, PosTextInputMode.Register)]
    [InlineData(PosFocusTrigger.Touch, false, true, PosTextInputMode.Register)]
    public void A_touch_opens_the_system_keyboard_unless_the_window_is_locked_or_it_is_missing(
        PosFocusTrigger trigger, bool locked, bool noSystem, PosTextInputMode mode) =>
        Assert.Equal(mode, PosDesignTextInputPolicy.Decide(PosDesignFieldKind.Text, trigger, Env(locked: locked, system: !noSystem)).Mode);

    [Fact]
    public void Keys_shrink_with_the_window_within_their_bounds()
    {
        // The three points are consistent with 7.4% of the window height held between 36 and 56.
        // 600 gives 44.4, 1080 would give about 79.9 and is capped at 56, and 400 would give 29.6
        // and is raised to 36.
        Assert.Equal(56, PosDesignTextInputPolicy.KeyHeight(1080));
        Assert.Equal(44.4, PosDesignTextInputPolicy.KeyHeight(600), 3);
        Assert.Equal(36, PosDesignTextInputPolicy.KeyHeight(400));
        // When the system keyboard fails, the policy falls back to the register keyboard.
        Assert.Equal(PosTextInputMode.Register, PosDesignTextInputPolicy.AfterSystemFailure().Mode);
    }
}
