namespace Garvora.Auth.Canon;

/// <summary>Whether the cloud's canonical record confirmed a write made from this register.</summary>
public enum CanonOutcome { Confirmed, Unconfirmed }
