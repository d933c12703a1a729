namespace Garvora.Auth.Screens;

/// <summary>Which ways of signing in a screen offers and, for a device code, the roles it asks for.</summary>
public sealed record SignInOptions(bool Password, bool Social, bool DeviceCode, IReadOnlyList<string> DeviceCodeAs)
{
    /// <summary>Staff registers: every way, device codes as the signed-in person.</summary>
    public static SignInOptions Staff { get; } = new(true, true, true, ["self"]);
}
