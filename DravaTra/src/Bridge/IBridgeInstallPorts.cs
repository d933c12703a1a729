namespace DravaTra.Bridge;

/// <summary>What <see cref="BridgeInstallFlow"/> does through the app: probe and install the local bridge, read and redeem its links, mint a pair code, wait.</summary>
public interface IBridgeInstallPorts
{
    /// <summary>The local bridge's port; null when nothing answers on this computer.</summary>
    Task<int?> ProbeAsync(CancellationToken ct);

    Task<BridgeInstallerResult> InstallAsync(Action<BridgeInstallState> report, CancellationToken ct);

    /// <summary>The bridge's <c>GET /links</c> body; null when it did not answer.</summary>
    Task<string?> LinksAsync(int port, CancellationToken ct);

    /// <summary>The bridge's <c>POST /links/redeem</c>: status (0 when unreachable) and body.</summary>
    Task<(int Status, string? Body)> RedeemAsync(int port, string code, string name, CancellationToken ct);

    Task<(Garvora.Core.Support.PairCodeResult Status, string? Code)> MintCodeAsync(string? locationId, string name, CancellationToken ct);

    Task DelayAsync(TimeSpan delay, CancellationToken ct);
}
