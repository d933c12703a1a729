namespace Garvora.RemoteSession.Host;

using Garvora.RemoteSession.Contract;

/// <summary>A probed snapshot of the device UI; drawing dimensions are folded in at capture time.</summary>
/// <param name="Nodes">The probed nodes.</param>
/// <param name="Screen">The screen key.</param>
/// <param name="Focus">The focused node, or <see langword="null"/>.</param>
/// <param name="AtRoot">Whether the device is at the root route.</param>
/// <param name="W">The drawing width.</param>
/// <param name="H">The drawing height.</param>
/// <param name="Secure">Whether a view is flagged secure and excluded from drawing.</param>
public sealed record HostSnapshot(
    IReadOnlyList<UiNode> Nodes,
    string Screen,
    string? Focus,
    bool AtRoot,
    int W,
    int H,
    bool Secure = false);

/// <summary>An event raised by a run's host.</summary>
public abstract record HostEvent
{
    /// <summary>
    /// The private constructor means only records nested inside HostEvent can derive from it, so
    /// Phase, Ended and Log are the only kinds of event. A handler that switches over these three
    /// covers every event a host can raise. Making the constructor protected or public would let
    /// event kinds appear that such handlers silently ignore.
    /// </summary>
    private HostEvent()
    {
    }

    /// <summary>The host entered a lifecycle phase.</summary>
    /// <param name="Value">The phase string.</param>
    /// <param name="Reason">An optional detail.</param>
    public sealed record Phase(string Value, string? Reason = null) : HostEvent;

    /// <summary>The run ended.</summary>
    /// <param name="Reason">The terminal reason.</param>
    /// <param name="Local">Whether the end originated locally.</param>
    public sealed record Ended(string Reason, bool Local) : HostEvent;

    /// <summary>New run log entries were appended.</summary>
    /// <param name="Entries">The appended entries.</param>
    public sealed record Log(IReadOnlyList<LogEntry> Entries) : HostEvent;
}

/// <summary>An encoded capture awaiting framing.</summary>
/// <param name="Epoch">The host epoch.</param>
/// <param name="Key">Whether this is a keyframe.</param>
/// <param name="W">The drawing width.</param>
/// <param name="H">The drawing height.</param>
/// <param name="Dpr">The device pixel ratio.</param>
/// <param name="Orientation">The orientation.</param>
/// <param name="Insets">The insets.</param>
/// <param name="Tiles">The keyframe tiles.</param>
public sealed record EncodedFrame(
    int Epoch,
    bool Key,
    int W,
    int H,
    double Dpr,
    string Orientation,
    Insets Insets,
    IReadOnlyList<EncodedTile> Tiles)
{
    /// <summary>Gets the total encoded bytes.</summary>
    public int Bytes => Tiles.Sum(static t => t.Bytes.Length);
}
