namespace DravaTra.Design.Sample;

/// <summary>A pending design draft changed: whose (account, location, device) and whether it was just written to the cloud.</summary>
public sealed record PosDesignPendingChange(string Account, string? LocationId, string? DeviceId, bool Written);
