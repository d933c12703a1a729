namespace Garvora.Platform.Paths;

/// <summary>A file read from the local copy without the network: its text and when it was fetched (Unix ms, 0 when unknown).</summary>
public sealed record CopySnapshot(string Body, long FetchedAtMs);
