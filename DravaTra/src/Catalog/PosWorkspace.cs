using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>
/// A workspace (screen board) of a location: its name, layout and design, and, for a device's own copy, the device it
/// belongs to and the board it was made from, its target form and the service mode it starts in (<c>table</c>, <c>counter</c>).
/// </summary>
public sealed record PosWorkspace(string Id, string Name, int Rev, PosScreenLayout Layout, JsonObject? LayoutJson,
    JsonObject? Design, string? DeviceId, string? BasedOn, PosFormFactor? Target, string? ServiceModeDefault = null)
{
    /// <summary>The name the cashier reads: a device's own profile is marked as such.</summary>
    public string Label => DeviceId is null ? Name : Name + " ✎";

    /// <summary>Reads one entry of <c>workspaces</c>; null without a usable layout.</summary>
    public static PosWorkspace? Of(string id, JsonObject o)
    {
        var layoutJson = PosDesignLayout.SanitizeLayout(o["layout"]);
        if (PosScreenLayout.Of(layoutJson) is not { } layout) return null;
        var name = ViewJson.Str(o["name"])?.Trim();
        return new PosWorkspace(id, string.IsNullOrEmpty(name) ? id : name, ViewJson.Int(o["rev"]) ?? 0, layout, layoutJson,
            o["design"] as JsonObject, ViewJson.Str(o["deviceProfile"]?["deviceId"]), ViewJson.Str(o["basedOn"]?["workspaceId"]),
            PosFormFactors.Parse(ViewJson.Str(o["target"]?["form"])),
            ViewJson.Str(o["serviceMode"]) is "table" or "counter" ? ViewJson.Str(o["serviceMode"]) : null);
    }
}
