namespace DravaTra.Design.Keyboard;

/// <summary>
/// What the machine offers for typing: touch hardware, an installed system touch keyboard, a locked (kiosk-like)
/// window, the OS kiosk mode, and the built-in keyboard forced by a switch.
/// </summary>
public sealed record PosKbEnvironment(bool Touch, bool SystemKeyboard, bool Locked, bool Kiosk, bool Forced);
