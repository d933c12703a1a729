using System.Text.Json.Nodes;
using DravaTra.Design.Draft;

namespace DravaTra.Catalog;

/// <summary>Reading a location's workspaces and deciding which one a device shows.</summary>
public static class PosWorkspaces
{
    /// <summary>The workspaces of a view-settings file (<c>workspaces</c>, <c>workspaceRouting</c>); null when it has none.</summary>
    public static PosWorkspaceSet? Read(JsonObject file)
    {
        if (file["workspaces"] is not JsonObject raw) return null;
        var list = raw.Where(p => p.Value is JsonObject).Select(p => PosWorkspace.Of(p.Key, (JsonObject)p.Value!)).OfType<PosWorkspace>().ToList();
        if (list.Count == 0) return null;
        var routing = file["workspaceRouting"] as JsonObject;
        return new PosWorkspaceSet(list, ViewJson.Str(routing?["defaultWorkspaceId"]), Map(routing?["byDevice"]), Map(routing?["byForm"]));
    }

    /// <summary>
    /// The workspace in force, in this order: the cashier's pick, the launch assignment, the device's own profile, the
    /// device's route, the form's route, the default, the first shared board. A board that is another known device's own profile is never picked
    /// by the shared rules nor offered for switching.
    /// </summary>
    public static PosActiveWorkspace Resolve(PosWorkspaceSet? set, PosWorkspaceContext ctx)
    {
        if (set is null || set.Workspaces.Count == 0) return PosActiveWorkspace.None;
        bool Free(PosWorkspace w) => w.DeviceId is null || w.DeviceId == ctx.DeviceId || !ctx.KnownDevices.Contains(w.DeviceId);
        var free = set.Workspaces.Where(Free).ToList();
        var options = free.Where(w => w.DeviceId is null || w.DeviceId == ctx.DeviceId)
            .Select(w => new PosActiveWorkspace.Option(w.Id, w.Label)).ToList();
        var rejected = set.Workspaces.Where(w => !Free(w)).Select(w => w.Id).ToList();
        PosActiveWorkspace? Pick(string? id, PosActiveWorkspace.Via via, string? key = null)
        {
            if (id is null) return null;
            if (set.Find(id) is { } w && Free(w)) return new PosActiveWorkspace(w, via, options, rejected, key);
            if (!rejected.Contains(id)) rejected.Add(id);
            return null;
        }
        var form = ctx.Form is { } f ? PosFormFactors.Id(f) : null;
        return Pick(ctx.Chosen, PosActiveWorkspace.Via.Device)
            ?? Pick(ctx.Launch, PosActiveWorkspace.Via.Launch)
            ?? Pick(ctx.DeviceId is { } own ? set.Workspaces.FirstOrDefault(w => w.DeviceId == own)?.Id : null, PosActiveWorkspace.Via.Device, "profile:" + ctx.DeviceId)
            ?? Pick(ctx.DeviceId is { } d ? set.ByDevice.GetValueOrDefault(d) : null, PosActiveWorkspace.Via.Routing, "device:" + ctx.DeviceId)
            ?? Pick(form is null ? null : set.ByForm.GetValueOrDefault(form), PosActiveWorkspace.Via.Form, "form:" + form)
            ?? Pick(set.DefaultId, PosActiveWorkspace.Via.Default)
            ?? (free.FirstOrDefault(w => w.DeviceId is null) is { } first
                ? new PosActiveWorkspace(first, PosActiveWorkspace.Via.First, options, rejected)
                : new PosActiveWorkspace(null, PosActiveWorkspace.Via.None, options, rejected));
    }

    /// <summary>How a workspace was picked, as logs and the device report name it.</summary>
    public static string Wire(PosActiveWorkspace.Via source) => source.ToString().ToLowerInvariant();

    /// <summary>A form factor as logs and the device report name it.</summary>
    public static string Wire(PosFormFactor formFactor) => PosFormFactors.Id(formFactor);

    private static IReadOnlyDictionary<string, string> Map(JsonNode? n) =>
        n is JsonObject o
            ? o.Where(p => ViewJson.Str(p.Value) is not null).ToDictionary(p => p.Key, p => ViewJson.Str(p.Value)!, StringComparer.Ordinal)
            : new Dictionary<string, string>();
}
