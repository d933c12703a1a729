namespace Garvora.Sync;

/// <summary>A value read through the local copy: how the read went, the value, when it was fetched.</summary>
public sealed record CopyRead<T>(CopyState State, T? Value, long? FetchedAtMs, Exception? Error = null)
{
    /// <summary>True when a value is there to use (fresh or from the copy).</summary>
    public bool Ok => Value is not null && State is not (CopyState.Missing or CopyState.MissingBlob or CopyState.Failed or CopyState.Error);
}
