namespace Garvora.Sync;

/// <summary>
/// How a read through the local copy ended. Network reads: <see cref="Ok"/> (from the cloud),
/// <see cref="Stale"/> (cloud unreachable, the local copy served), <see cref="MissingBlob"/>
/// (the cloud has no such file), <see cref="Missing"/> (neither cloud nor copy). Record reads:
/// <see cref="Actual"/>/<see cref="Fresh"/> (current), <see cref="Cached"/> (an older copy),
/// <see cref="Failed"/>/<see cref="Error"/> (nothing usable).
/// </summary>
public enum CopyState
{
    Ok,
    Stale,
    MissingBlob,
    Missing,
    Actual,
    Fresh,
    Cached,
    Failed,
    Error,
}
