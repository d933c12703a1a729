namespace Garvora.UI.Windowing;

/// <summary>How a person signed in: password, a social provider, or a device code approved elsewhere.</summary>
public enum SignInVia { Password, Social, Device }
