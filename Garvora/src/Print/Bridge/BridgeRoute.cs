namespace Garvora.Print.Bridge;

/// <summary>Which bridge a call takes.</summary>
public enum BridgeRoute { None, Loopback, Lan }
