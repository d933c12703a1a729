namespace Garvora.UI.Localization;

/// <summary>The local bridge as the bridge screen shows it: still being looked for, answering, or not found.</summary>
public enum BridgeScreenLocal { Checking, Connected, Missing }
