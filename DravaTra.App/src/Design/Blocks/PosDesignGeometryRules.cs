using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Model;
namespace DravaTra.App.Design.Blocks;
/// <summary>The Taking geometry per part: <c>setGeometry {key|null}</c> is one part's own value and null
/// inherits it again. Pure.</summary>
public static class PosDesignGeometryRules
{
    public static IReadOnlyList<System.Collections.Generic.KeyValuePair<string, string[]>> Keys =>
        PosDesignOps.GeometryValues;
    public static JsonObject Set(string key, string value) => new()
    {
        ["op"] = "setGeometry", ["geometry"] = new JsonObject { [key] = value },
    };
    /// <summary>Every geometry key back to inherited.</summary>
    public static JsonObject Reset() => new()
    {
        ["op"] = "setGeometry", ["geometry"] = null,
    };
    /// <summary>One key's current value, by the contract's own wire word.</summary>
    public static string Code<T>(T v) where T : struct, Enum => v.ToString().ToLowerInvariant();
    /// <summary>
    /// Any key other than the three named reads UiScale.
    /// </summary>
    public static string Value(PosTakingGeometry g, string key) => key switch
    {
        "ticketSide" => Code(g.TicketSide),
        "ticketWidth" => Code(g.TicketWidth),
        "layoutMode" => Code(g.LayoutMode),
        _ => Code(g.UiScale),
    };
    /// <summary>The contract's order is the row order; the current value is the selected, no-op row.</summary>
    public static IReadOnlyList<PosDesignChoice> Choices(PosTakingGeometry now, string key)
    {
        var cur = Value(now, key);
        // First throws when the key is not in the contract's list, so callers must pass one of its
        // keys.
        var values = Keys.First(k => k.Key == key).Value;
        return
        [
            .. values.Select(v => new PosDesignChoice(v, v == cur ? null : Set(key, v), v == cur)),
        ];
    }
    /// <summary>One part's own geometry laid over the inherited value, so the preview and the status
    /// bar read it; an absent key keeps the inherited one.</summary>
    public static PosTakingGeometry Overlay(PosTakingGeometry site, JsonObject g)
    {
        // Has reads g, so it may only be called after the null check below.
        bool Has(string key)
        {
            // A key counts only when its string is one of the contract's values; otherwise the
            // inherited value stays, whatever Of parsed for it.
            var v = PosDesignJson.Str(g[key]);
            return v is not null && Keys.First(k => k.Key == key).Value.Contains(v);
        }
        // Null or empty geometry returns site unchanged.
        if (g is null || g.Count == 0)
        {
            return site;
        }
        var part = PosTakingGeometry.Of(g);
        return site with
        {
            TicketSide = Has("ticketSide") ? part.TicketSide : site.TicketSide,
            TicketWidth = Has("ticketWidth") ? part.TicketWidth : site.TicketWidth,
            LayoutMode = Has("layoutMode") ? part.LayoutMode : site.LayoutMode,
            UiScale = Has("uiScale") ? part.UiScale : site.UiScale,
        };
    }
    /// <summary>The part's own geometry (null when it authors none), for the Taking-screen display.</summary>
    public static JsonObject PartGeometry(PosViewSettings view)
    {
        var design = view.Workspace.Workspace?.Design;
        var layout = view.Workspace.Workspace?.Layout;
        if (design is null || layout is null)
        {
            return null;
        }
        // The device's form factor is used only when the layout defines a form for it; otherwise
        // the "base" part is read.
        var resolved = view.Screen.FormFactor is { } ff && layout.Forms.ContainsKey(ff)
            ? PosFormFactors.Id(ff) : "base";
        var part = PosScreenDesigns.PartOf(design, resolved);
        return part["geometry"] as JsonObject;
    }
    /// <summary>The screen as the device sees it while designing: the part's geometry overlaid.</summary>
    public static PosViewSettings WithDesign(PosViewSettings view)
    {
        // An empty geometry object, like null, returns the same view.
        var g = PartGeometry(view);
        return g is not null && g.Count > 0
            ? view with { Geometry = Overlay(view.Geometry, g) }
            : view;
    }
    /// <summary>The layout mode's code when the room is too small for it and the layout falls back,
    /// otherwise null.</summary>
    public static string AutoReason(PosTakingGeometry g, double width, double height, double minTile)
    {
        // Returns the configured mode's code, not the one fallen back to.
        var layouts = PosTakingLayouts.Resolve(g, width, height, minTile);
        return !layouts.Fallback ? null : Code(g.LayoutMode);
    }
}
