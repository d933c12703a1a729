namespace Garvora.Device.Bridge;

/// <summary>The note the bridge screen shows about the LAN pair: none, the LAN bridge serves as backup, or it was given this register.</summary>
public enum BridgeScreenLanNote { None, Back, Given }
