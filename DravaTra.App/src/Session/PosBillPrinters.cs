using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Device.Bridge;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;
using Garvora.Print.Bridge;
using Garvora.RemoteSession;

namespace DravaTra.App.Session;

/// <summary>A printer the operator picked.</summary>
public sealed record PrinterPick(PrinterTarget Target);

/// <summary>Session-level glue for pick-sheet bill printing: the remembered per-location
/// printer, the catalog disclosure (device groups + account InventoryJson), the CAPS asks,
/// the fiscal-unit view, and the new-bill default chain. The PURE rules live in Garvora.Orders
/// (PrinterGroups/FiscalPrint); this is the thin transport shell.</summary>
internal static class PosBillPrinters
{
    /// <summary>The location's remembered target; empty (Auto) the first time.</summary>
    public static DevicePrinterPref Pref(PosSession s, string locationId) => s.Prefs.DevicePrinter(locationId);

    public static void SetPref(PosSession s, string locationId, DevicePrinterPref pref)
        => s.Prefs.SetDevicePrinter(locationId, pref);

    /// <summary>The location's printer groups, from its view's appearance.
    /// Null without a location.</summary>
    public static IReadOnlyList<PrinterGroup> Groups(PosSession s, string locationId)
        => string.IsNullOrWhiteSpace(locationId) ? null
            : PrinterGroups.ParseAppearance(s.Controller.ViewFor(locationId)?.AppearanceJson);

    /// <summary>Every printer the operator may name: the casher's OWN synced bridge host
    /// (LAN, its cert fingerprint) when it is reachable; otherwise the location's account
    /// inventory (cloud, best-effort on a short budget). A host that answers with an error
    /// yields no printers.</summary>
    public static async Task<IReadOnlyList<LocationPrinter>> ListAsync(
        PosSession s, string locationId, CancellationToken ct)
    {
        try
        {
            var link = await OwnLinkAsync(s, ct).ConfigureAwait(false);
            if (link is not null)
            {
                using var http = LanHttp.Client(link.Fingerprint, timeout: TimeSpan.FromSeconds(6));
                using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + "/devices");
                // An empty token sends the request without an Authorization header.
                if (link.Token.Length > 0)
                    req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
                using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
                // A host that answers with an error status returns empty here and never reaches
                // the cloud fallback, unlike a host that cannot be reached.
                if (!resp.IsSuccessStatusCode)
                    return Array.Empty<LocationPrinter>();
                return PrinterGroups.FromLocalDevices(
                    JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false)));
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                        or TaskCanceledException or JsonException)
        {
            // Only the caller's cancellation escapes. A host timeout or a dropped connection falls
            // through to the cloud inventory below.
            ct.ThrowIfCancellationRequested(); // shell open Cancel → abort; else best-effort
        }
        if (string.IsNullOrWhiteSpace(locationId) || !s.CloudReachable())
            return Array.Empty<LocationPrinter>();
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // This 8-second budget is linked to the caller's token. Its expiry surfaces as
            // OperationCanceledException and is caught, while the caller's own cancel is rethrown
            // by the check in the catch.
            cts.CancelAfter(TimeSpan.FromSeconds(8));
            // The cashier's own token is scoped to its assigned locations — the server hands
            // that account's InventoryJson.
            var rep = await s.StaffApi.GetAsync("/bridge/account", cts.Token).ConfigureAwait(false);
            // Only printers belonging to locationId are taken from the account's inventory.
            return PrinterGroups.FromInventoryReply(rep, locationId);
        }
        catch (Exception ex) when (ex is StaffApiException or HttpRequestException
                                        or IOException or JsonException or OperationCanceledException)
        {
            ct.ThrowIfCancellationRequested(); // shell open Cancel → abort; else best-effort
            return Array.Empty<LocationPrinter>();
        }
    }

    /// <summary>The target's caps, read from the host's /devices. Null when the host can't
    /// be asked — the caller then relabels no head rather than guessing a cap.</summary>
    public static async Task<PrintDocPrinterCaps> CapsAsync(PosSession s, PrinterTarget target, CancellationToken ct)
    {
        try
        {
            var link = await OwnLinkAsync(s, ct).ConfigureAwait(false);
            if (link is null) return null;
            // This uses a 4-second limit, shorter than the 6 seconds ListAsync allows for the same
            // /devices call.
            using var http = LanHttp.Client(link.Fingerprint, timeout: TimeSpan.FromSeconds(4));
            using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + "/devices");
            if (link.Token.Length > 0)
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            // A null target passes a null device id.
            return PrinterGroups.CapsFromLocalDevices(
                JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false)),
                target?.DeviceId);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                        or TaskCanceledException or JsonException)
        {
            ct.ThrowIfCancellationRequested(); // shell open Cancel → abort; else best-effort
            return null;
        }
    }

    /// <summary>The host's full GET /devices document. Null when unreachable.</summary>
    public static async Task<JsonNode> LocalDevicesAsync(PosSession s, CancellationToken ct)
    {
        try
        {
            var link = await OwnLinkAsync(s, ct).ConfigureAwait(false);
            if (link is null) return null;
            using var http = LanHttp.Client(link.Fingerprint, timeout: TimeSpan.FromSeconds(4));
            using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + "/devices");
            if (link.Token.Length > 0)
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                        or TaskCanceledException or JsonException)
        {
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    /// <summary>The fiscal units: from the synced host's GET /devices when it answers (flag
    /// true), else from the location's account inventory (flag false), else none.</summary>
    public static async Task<(IReadOnlyList<FiscalKkt>, bool)> KktsAsync(
        PosSession s, string locationId, CancellationToken ct)
    {
        // LocalDevicesAsync returns null on an error status as well as on failure, so here, unlike
        // ListAsync, a host answering with an error still falls back to the cloud inventory.
        var devices = await LocalDevicesAsync(s, ct).ConfigureAwait(false);
        if (devices is not null)
            return (FiscalPrint.Kkts(devices), true);
        // Without a location or cloud access the list is empty and the flag is false, the same as
        // the cloud result.
        if (string.IsNullOrWhiteSpace(locationId) || !s.CloudReachable())
            return (Array.Empty<FiscalKkt>(), false);
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(TimeSpan.FromSeconds(8));
            var rep = await s.StaffApi.GetAsync("/bridge/account", cts.Token).ConfigureAwait(false);
            return (FiscalPrint.KktsFromInventory(rep, locationId), false);
        }
        catch (Exception ex) when (ex is StaffApiException or HttpRequestException
                                        or IOException or JsonException or OperationCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return (Array.Empty<FiscalKkt>(), false);
        }
    }

    /// <summary>The connected device's OWN synced host, with its port revalidated.</summary>
    private static Task<BridgeLink> OwnLinkAsync(PosSession s, CancellationToken ct)
        => s.Bridge.DeviceLinkAsync(ct, probe: true);

    // Stable id of the host on a given loopback port, cached per port.
    private static readonly Dictionary<int, string> LocalIds = new();

    /// <summary>
    /// The cache is static and shared by every session, so all access to it goes through this gate.
    /// </summary>
    private static readonly System.Threading.Lock LocalIdsGate = new();

    public static async Task<string> LocalBridgeIdAsync(PosSession s, CancellationToken ct)
    {
        // The known port is used first and probing happens only without one. When neither gives a
        // port, there is no id.
        var link = s.Bridge.LocalPort.Value ?? await s.Bridge.ProbeLocalAsync(ct).ConfigureAwait(false);
        if (link is not int port) return null;
        // Only the lookup holds the lock, not the fetch. Two callers on the same uncached port may
        // both ask /health, and the later write wins.
        using (LocalIdsGate.EnterScope()) if (LocalIds.TryGetValue(port, out var cached)) return cached;
        try
        {
            // Fresh client without proxy and with short timeouts, so a dead port fails fast.
            using var http = new HttpClient(new SocketsHttpHandler
            {
                UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(1),
            });
            // When this 2-second limit expires it raises TaskCanceledException, which is caught.
            // The ct check then tells it apart from a caller cancel.
            http.Timeout = TimeSpan.FromSeconds(2);
            var v = (JsonNode.Parse(await http.GetStringAsync($"http://127.0.0.1:{port}/health", ct)
                        .ConfigureAwait(false)) as JsonObject)?["deviceId"] as JsonValue;
            // A missing, non-string or blank deviceId is never cached, so the next call probes the
            // port again.
            if (v is null || !v.TryGetValue<string>(out var id) || string.IsNullOrWhiteSpace(id)) return null;
            using (LocalIdsGate.EnterScope()) LocalIds[port] = id;
            return id;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                        or TaskCanceledException or JsonException)
        {
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    /// <summary>A picked target's route: the local host id rides along only when the target
    /// names a bridge.</summary>
    public static async Task<PrecheckRoute> RouteAsync(
        PosSession s, PrinterTarget target, CancellationToken ct)
        => target is null ? null : new PrecheckRoute(target,
            string.IsNullOrEmpty(target.BridgeId) ? null : await LocalBridgeIdAsync(s, ct).ConfigureAwait(false));

    /// <summary>The target to print the PRE-RECEIPT on: with an applied paper and nothing
    /// picked, the paper's target over the location's default; otherwise the registry's
    /// chain from the remembered pick, with the cashier's choice when one was picked.</summary>
    public static PrinterTarget PrecheckTarget(
        PosSession s, string locationId, bool picked, PrinterTarget choice, PrintDocApplied ap = null)
    {
        var pref = Pref(s, locationId);
        // The applied override is the receipt paper's identity: every SILENT fallback
        // (nothing picked this confirm) prints on its paper rather than the location's family.
        if (ap is not null && !picked)
            return PrintDocPaper.Target(ap, fiscal: false, remembered: null,
                PrinterGroups.PrecheckTarget(pref));
        // When nothing was picked, choice is ignored.
        return picked
            ? PrinterGroups.PrecheckTarget(pref, choice)
            : PrinterGroups.PrecheckTarget(pref);
    }

    // The picker's destination summary (shell): the pick's name, the roster's current name,
    // the device id — plus "offline" for a listed device that is offline.
    public static string Label(PrinterTarget t, IReadOnlyList<LocationPrinter> available, string offline)
    {
        // Both t and available must be non-null. A target missing from the roster gets no offline
        // marker.
        var have = available.FirstOrDefault(a => PrinterGroups.SamePrinter(a.Target, t));
        // The order is the pick's own name, then the roster's non-empty name, then the device id.
        // For example, a pick with no name listed as "Bar" gives "Bar", and an unnamed, unlisted
        // pick gives its DeviceId.
        var name = !string.IsNullOrWhiteSpace(t.Name) ? t.Name
            : (have?.Name is { Length: > 0 } haveName ? haveName : t.DeviceId);
        // With offline = "offline", a listed offline "Bar" reads "Bar · offline".
        return have is not null && have.Offline ? $"{name} · {offline}" : name;
    }
}
