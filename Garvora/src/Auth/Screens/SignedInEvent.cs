using Garvora.UI.Windowing;

namespace Garvora.Auth.Screens;

/// <summary>A finished sign-in: how it was done and, for a device code, what it was approved for.</summary>
public sealed record SignedInEvent(SignInVia Via, DeviceCodeIdentity? Device);
