namespace DravaTra.Service.PrintQueue;

/// <summary>A print job waiting in the device bridge's queue.</summary>
public sealed record BridgePrintJob(string OpId, string? DeviceId, string? Role, int Attempts, string? LastErr, DateTimeOffset QueuedAt);
