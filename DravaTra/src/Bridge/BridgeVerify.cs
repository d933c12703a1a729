namespace DravaTra.Bridge;

/// <summary>The check of a downloaded bridge installer against its release record.</summary>
public enum BridgeVerify { Ok, SizeMismatch, HashMismatch }
