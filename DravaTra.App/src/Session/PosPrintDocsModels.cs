using System.IO;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Orders.Bill;
using DravaTra.Print;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>
/// Assembles the print-documents screen's model (`PosPrintDocsModel`) over the open session:
/// the session's print-docs store backs the document ports; a test print routes over the shared
/// precheck printer; editing is gated by <c>CanHallAdmin</c>.
/// </summary>
public static class PosPrintDocsModels
{
    /// <summary>The session's current location id: the taking's location, else the session's current one.</summary>
    public static string? LocationOf(PosSession s) =>
        s.Controller.Taking.Value.Location?.Id ?? s.CurrentLocation?.Id;

    /// <summary>Creates the screen's model over <paramref name="s"/>.</summary>
    public static PosPrintDocsModel For(PosSession s, Func<Task<bool>> approve)
    {
        PosPrintDocsStore store = s.PrintDocs;
        // GetDirectoryName returns null for a root path. UiFile is then null and no sidecar is
        // used.
        string? dir = Path.GetDirectoryName(store.Pending.Path);
        PosPrintDocsModel model = new(new PosPrintDocsPorts
        {
            Location = () => LocationOf(s),
            Workspace = () =>
            {
                string? loc = LocationOf(s);
                // A missing location or an unassigned workspace both make the port return null.
                string? ws = loc is null ? null : store.WorkspaceId(loc);
                if (ws is null)
                {
                    return null;
                }
                // loc is non-null here, because a workspace id is only looked up when there is a
                // location.
                Catalog.PosWorkspace? cached = s.Controller.ViewFor(loc!)?.Workspace.Workspace;
                // Falls back to the raw workspace id as the name when there is no cached view or
                // it holds a different workspace.
                string name = cached is not null && cached.Id == ws ? cached.Name : ws;
                return (ws, name);
            },
            DeviceId = () => store.DeviceId,
            File = loc => store.File(loc),
            Save = (loc, edit, ct) => store.SaveAsync(edit, loc, ct),
            Status = loc => store.Status(loc),
            Discard = (loc, ct) => store.DiscardAsync(loc, ct),
            CanEdit = () => s.CanHallAdmin,
            Approve = approve,
            TestPrint = async (loc, doc, target, intent, ct) =>
            {
                PrecheckRoute? route = await PosBillPrinters.RouteAsync(s, target, ct).ConfigureAwait(false);
                // A new printer is built per test print. It reads the feed state at print time,
                // and the job id is "pdt_" plus the current Unix milliseconds.
                return await new PrecheckPrinter(s.Bridge.PrintAsync, s.Hardware, () => s.Monitor.FeedState == Garvora.Core.Net.WsState.Open)
                    .PrintAsync(loc, doc, "pdt_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), s.PrecheckText(), ct, intent, route)
                    .ConfigureAwait(false);
            },
            TestPrintByRole = async (loc, doc, target, role, ct) =>
            {
                PrecheckRoute? route = await PosBillPrinters.RouteAsync(s, target, ct).ConfigureAwait(false);
                return await new PrecheckPrinter(s.Bridge.PrintAsync, s.Hardware, () => s.Monitor.FeedState == Garvora.Core.Net.WsState.Open)
                    .PrintAsync(loc, doc, "pdt_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), s.PrecheckText(), ct, null, route, role)
                    .ConfigureAwait(false);
            },
            // KKT discovery and the fiscal test print go through the shared bill printers,
            // with the session's local devices as the fiscal printer's device source.
            Kkts = (loc, ct) => PosBillPrinters.KktsAsync(s, loc, ct),
            TestPrintFiscal = (loc, doc, kind, kkt, ct) => new PrecheckPrinter(
                    s.Bridge.PrintAsync, s.Hardware, () => s.Monitor.FeedState == Garvora.Core.Net.WsState.Open,
                    s.Bridge.FiscalPrintDocAsync, c => PosBillPrinters.LocalDevicesAsync(s, c))
                .PrintFiscalAsync(
                    loc, doc, "pdt_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), kind,
                    // Allowed only for a document kind whose definition permits fiscal print.
                    (PosPrintDocsModel.Def(kind)?.FiscalAllowed ?? false),
                    new FiscalPrintTarget(kkt.DeviceId, kkt.BridgeId, kkt.Name),
                    s.PrecheckText(), FiscalPrintTexts.Of(s.Locale), ct),
            DevicePrinter = loc => PosBillPrinters.PrecheckTarget(s, loc, false, null),
            // The session's locale.
            Locale = () => s.Locale,
            Paper = s.PrecheckText,
            // The money samples ride the shift and write-off models' labels.
            Money = () => new PosPrintDocsSample.MoneyLabels(
                PosShiftModel.ReportLabels(), PosShiftModel.MovementLabels(), PosWriteoffModel.BlankLabels()),
            // The location's display name and currency, and its business type.
            LocationInfo = loc => (s.Location(loc)?.DisplayName ?? "", s.CurrencyOf(loc)),
            Vertical = loc => s.Location(loc)?.BusinessType,
            UiFile = dir is null ? null : Path.Combine(dir, "print-docs-ui.json"),
        });
        // The screen's strings come from the session's text bundle.
        model.Texts = new PosPrintDocsTexts(s.Text);
        return model;
    }

    /// <summary>The print-docs UI sidecar path beside the session's pending print-docs store.</summary>
    private static string? UiPath(PosSession s)
    {
        // This must give the same path as the model's UiFile, so the Wi-Fi entries land in the
        // file the model is given.
        string? dir = Path.GetDirectoryName(s.PrintDocs.Pending.Path);
        return dir is null ? null : Path.Combine(dir, "print-docs-ui.json");
    }

    /// <summary>A site's saved Wi-Fi, or null.</summary>
    public static (string Ssid, string Password)? Wifi(PosSession s, string locationId)
    {
        try
        {
            string? path = UiPath(s);
            if (path is null || !File.Exists(path))
            {
                return null;
            }
            // A missing file section or location key yields null. A non-string value makes
            // GetValue throw InvalidOperationException, which is caught below.
            JsonNode? rec = JsonNode.Parse(File.ReadAllText(path))?["wifi"]?[locationId];
            string? ssid = rec?["ssid"]?.GetValue<string>();
            // An empty SSID counts as no saved Wi-Fi, and a missing password reads as "".
            return ssid is { Length: > 0 } ? (ssid, rec?["password"]?.GetValue<string>() ?? "") : null;
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidOperationException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Saves a site's Wi-Fi in the sidecar, or removes it for a null SSID; written via a temp file.</summary>
    public static void SaveWifi(PosSession s, string locationId, string? ssid, string password)
    {
        string? path = UiPath(s);
        if (path is null)
        {
            return;
        }
        // I/O, access and JSON errors are swallowed, and the caller gets no signal that the save
        // failed.
        try
        {
            // A root that parses to a non-object is replaced by an empty object. Malformed JSON
            // throws instead, so nothing is written.
            JsonObject root = File.Exists(path)
                ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject()
                : new JsonObject();
            JsonObject wifi = root["wifi"] as JsonObject ?? new JsonObject();
            if (ssid is null)
            {
                // Removing an absent location is a no-op.
                wifi.Remove(locationId);
            }
            else
            {
                wifi[locationId] = new JsonObject { ["ssid"] = ssid, ["password"] = password };
            }
            root["wifi"] = wifi;
            string? dir = Path.GetDirectoryName(path);
            // A bare file name gives an empty directory, and CreateDirectory would throw on it.
            if (dir is { Length: > 0 })
            {
                Directory.CreateDirectory(dir);
            }
            // Writing beside the target and then moving it over means a reader sees the old file
            // or the new one, never a partial write.
            File.WriteAllText(path + ".tmp", root.ToJsonString());
            File.Move(path + ".tmp", path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>Whether the print-docs model over the session enables long press.</summary>
    public static bool LongPressEnabled(PosSession s) => For(s, () => Task.FromResult(false)).LongPressEnabled;
}
