namespace Garvora.Platform.Update;

/// <summary>
/// The channel of an install that does not update itself (a sideloaded package, a plain folder):
/// it never offers anything, and asking it to download or install is a mistake of the caller.
/// </summary>
public sealed class NoUpdateChannel(string reason) : IUpdateChannel
{
    /// <summary>Why this install does not update itself (<c>sideload</c>, <c>unpackaged</c>).</summary>
    public string Reason { get; } = reason;

    public bool CanUpdate => false;

    public Task<UpdateOffer?> CheckAsync(string currentVersion, CancellationToken ct) => Task.FromResult<UpdateOffer?>(null);

    public Task DownloadAsync(UpdateOffer offer, IProgress<double> progress, CancellationToken ct) =>
        throw new InvalidOperationException($"this install does not update itself ({Reason})");

    public Task<UpdateApplied> ApplyAsync(UpdateOffer offer, CancellationToken ct) =>
        throw new InvalidOperationException($"this install does not update itself ({Reason})");
}
