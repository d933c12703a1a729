namespace DravaTra.Bridge;

/// <summary>How a roster device is doing, as the bridge reports it.</summary>
public enum BridgeDeviceHealth { Ok, Warning, Limited, Error, Failed, Offline }
