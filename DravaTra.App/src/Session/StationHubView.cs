using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Session;

/// <summary>
/// What the station hub shows — one immutable snapshot the view binds to.
/// </summary>
public sealed record StationHubView
{
    /// <summary>The trust boundary this till runs under (<see cref="StationMode.Undecided"/> on first use).</summary>
    public StationMode Mode { get; init; }

    /// <summary>The pairing QR this till is showing, or null.</summary>
    public StationQr? Qr { get; init; }

    /// <summary>One station's pairing requests (principal view), most recent first.</summary>
    public IReadOnlyList<StationPair> Pairs { get; init; } = System.Array.Empty<StationPair>();

    /// <summary>Devices seen on the server (store view).</summary>
    public IReadOnlyList<StationDevice> Devices { get; init; } = System.Array.Empty<StationDevice>();

    /// <summary>True while a server call is in flight.</summary>
    public bool Busy { get; init; }

    /// <summary>What the cashier needs to act on, or null.</summary>
    public string? Error { get; init; }

    /// <summary>A reassuring status line (paired, registered, declined …), or null.</summary>
    public string? Notice { get; init; }

    /// <summary>One station's server-driven outcomes, oldest first.</summary>
    public IReadOnlyList<StationOutcome> Outcomes { get; init; } = System.Array.Empty<StationOutcome>();

    /// <summary>Wall-clock seconds the snapshot was taken at — what the countdowns run against.</summary>
    public long Now { get; init; }

    /// <summary>This till's own device id, so its row can be marked, or null.</summary>
    public string? OwnDeviceId { get; init; }

    /// <summary>
    /// Pairs still awaiting the cashier — what the principal surfaces under PAIRING on the
    /// Stations screen.
    /// </summary>
    /// <remarks>
    /// One whose decide-by time has <b>run out</b> is not listed; one without a decide-by time is.
    /// </remarks>
    public IReadOnlyList<StationPair> Pending =>
        Pairs.Where(p => p.AwaitsCashier && (p.DecideBy == 0 || p.DecideBy >= Now * 1000)).ToList();

    /// <summary>The devices the server trusts — what the store view lists.</summary>
    public IReadOnlyList<StationDevice> Trusted => Devices.Where(d => d.Trusted).ToList();

    /// <summary>
    /// Seconds left on the pairing QR, or <c>0</c> with none issued.
    /// </summary>
    public long QrSecondsLeft => Qr is { } q ? System.Math.Max(0, q.ExpiresAt - Now) : 0;

    /// <summary>
    /// Where the QR sits in its life: the state of its pair when one is known, otherwise
    /// "expired" (the window closed without a pair — offer a new one) or "issued" (a QR this
    /// till is offering and that has no known pair yet).
    /// </summary>
    public string? QrState => Qr is not { } q
        ? null
        : Pairs.FirstOrDefault(p => p.PairId == q.PairId)?.State
          ?? (QrSecondsLeft <= 0 ? "expired" : "issued");
}
