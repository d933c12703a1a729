namespace DravaTra.Print;

/// <summary>The printer a document goes to when its own printer does not answer.</summary>
public sealed record PrintDocFallback(string DeviceId, string? BridgeId, string? Name);
