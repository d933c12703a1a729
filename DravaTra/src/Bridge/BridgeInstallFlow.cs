using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace DravaTra.Bridge;

/// <summary>
/// Installing and linking a bridge on this computer, step by step: find it or install it, wait
/// until it answers, and unless it is already linked to the account, mint a pair code in the cloud
/// and redeem it at the bridge. Every step is reported; the last report says how it ended.
/// </summary>
public sealed class BridgeInstallFlow(IBridgeInstallPorts ports)
{
    /// <summary>How long a started bridge has to answer: this many probes a second apart.</summary>
    public const int StartProbes = 30;

    /// <summary>The same for an install the Microsoft Store runs.</summary>
    public const int StoreProbes = 300;

    public async Task RunAsync(string? locationId, string? locationName, string deviceName, Action<BridgeInstallState> report,
        CancellationToken ct)
    {
        var port = await ports.ProbeAsync(ct).ConfigureAwait(false);
        if (port is null)
        {
            report(new BridgeInstallState(BridgeInstallStep.Download, null, LocationName: locationName));
            var result = await ports.InstallAsync(report, ct).ConfigureAwait(false);
            if (result is not (BridgeInstallerResult.Installed or BridgeInstallerResult.StorePending))
            {
                report(Failed(result switch
                {
                    BridgeInstallerResult.Unreachable => BridgeInstallFailure.Network,
                    BridgeInstallerResult.Invalid => BridgeInstallFailure.Verify,
                    _ => BridgeInstallFailure.Install,
                }, locationName));
                return;
            }
            // A store install finishes outside the app, so the bridge gets longer to appear.
            var store = result == BridgeInstallerResult.StorePending;
            report(new BridgeInstallState(store ? BridgeInstallStep.WaitPairing : BridgeInstallStep.Start, null, LocationName: locationName));
            for (var i = 0; port is null && i < (store ? StoreProbes : StartProbes); i++)
            {
                await ports.DelayAsync(TimeSpan.FromSeconds(1), ct).ConfigureAwait(false);
                port = await ports.ProbeAsync(ct).ConfigureAwait(false);
            }
            if (port is null)
            {
                report(Failed(BridgeInstallFailure.NoStart, locationName));
                return;
            }
        }
        if (IsLinked(await ports.LinksAsync(port.Value, ct).ConfigureAwait(false)))
        {
            report(new BridgeInstallState(BridgeInstallStep.Done, null, LocationName: locationName));
            return;
        }
        report(new BridgeInstallState(BridgeInstallStep.CheckPublisher, null, LocationName: locationName));
        var (minted, code) = await ports.MintCodeAsync(locationId, deviceName, ct).ConfigureAwait(false);
        if (minted == PairCodeResult.Forbidden)
        {
            report(new BridgeInstallState(BridgeInstallStep.NeedOwner, null, LocationName: locationName));
            return;
        }
        if (minted != PairCodeResult.Minted || code is null)
        {
            report(Failed(BridgeInstallFailure.Pairing, locationName));
            return;
        }
        var (status, _) = await ports.RedeemAsync(port.Value, code, deviceName, ct).ConfigureAwait(false);
        report(status is >= 200 and <= 299 or 409
            ? new BridgeInstallState(BridgeInstallStep.Done, null, LocationName: locationName)
            : Failed(status == 0 ? BridgeInstallFailure.Discovery : BridgeInstallFailure.Pairing, locationName));
    }

    /// <summary>The body of <c>POST /bridge/pair-code</c>: the bridge's name and, when known, its location.</summary>
    public static JsonObject MintBody(string? locationId, string name)
    {
        var body = new JsonObject { ["name"] = name };
        if (!string.IsNullOrEmpty(locationId)) body["locationId"] = locationId;
        return body;
    }

    /// <summary>A refused pair-code request: 401/403 need the owner, anything else is unexpected.</summary>
    public static PairCodeResult ClassifyMintError(int status) =>
        status is 401 or 403 ? PairCodeResult.Forbidden : PairCodeResult.Unexpected;

    /// <summary>The bridge's links reply (<c>{"linked":true}</c> or a non-empty <c>links</c> list) says it already belongs to an account.</summary>
    private static bool IsLinked(string? links)
    {
        if (string.IsNullOrWhiteSpace(links)) return false;
        try
        {
            return JsonNode.Parse(links) is JsonObject o
                   && (o["linked"] is JsonValue v && v.TryGetValue<bool>(out var linked) && linked || o["links"] is JsonArray { Count: > 0 });
        }
        catch (JsonException) { return false; }
    }

    private static BridgeInstallState Failed(BridgeInstallFailure why, string? locationName) =>
        new(BridgeInstallStep.Failed, null, why, locationName);
}
