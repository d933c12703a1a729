using System.Text.Json.Nodes;
using DravaTra.Design.Model;
using Garvora.UI.Input;

namespace DravaTra.Catalog;

/// <summary>
/// The taking screen as a location's layout resolves it for this device's form factor: which elements show, the order
/// of each zone's ids, and the function pad's grid. Without a layout every catalogue element stands in its default zone.
/// </summary>
public sealed class PosScreenView
{
    private static readonly PosDesignLayout.ResolvedLayout Defaults =
        PosDesignLayout.Resolve(new JsonObject(), _ => true, PosPadMode.AsSaved, PosScreenCatalog.Defaults, false);

    private PosScreenView(PosFormFactor? formFactor, PosDesignLayout.ResolvedLayout? resolved, PosFunctionPad? pad)
    {
        FormFactor = formFactor;
        Resolved = resolved;
        Pad = pad;
    }

    /// <summary>No layout and no device known: the catalogue's defaults.</summary>
    public static PosScreenView None { get; } = new(null, null, null);

    public PosFormFactor? FormFactor { get; }

    /// <summary>The resolved layout; null when the location saved none.</summary>
    public PosDesignLayout.ResolvedLayout? Resolved { get; }

    /// <summary>The function pad; null when the layout sets none.</summary>
    public PosFunctionPad? Pad { get; }

    public bool HasLayout => Resolved is not null;

    /// <summary>The view of <paramref name="layout"/> for <paramref name="formFactor"/> (the form's part, else the base part).</summary>
    public static PosScreenView Of(PosScreenLayout? layout, JsonObject? layoutJson, PosFormFactor? formFactor)
    {
        if (layout is null) return new PosScreenView(formFactor, null, null);
        var part = PosScreenLayouts.PartFor(layout, formFactor);
        var field = new JsonObject
        {
            ["zones"] = new JsonObject(part.Zones.Select(z => KeyValuePair.Create(z.Key,
                (JsonNode?)new JsonArray([.. z.Value.Select(id => (JsonNode)JsonValue.Create(id)!)])))),
            ["hidden"] = new JsonArray([.. part.Hidden.Select(id => (JsonNode)JsonValue.Create(id)!)]),
        };
        var resolved = PosDesignLayout.Resolve(field, _ => true, PosPadMode.Compact, PosScreenCatalog.Defaults, true);
        var key = formFactor is { } f && layout.Forms.ContainsKey(f) ? PosFormFactors.Id(f) : "base";
        PosFunctionPad? pad = null;
        if (layoutJson is not null && PosDesignLayout.PartOf(layoutJson, key)["pad"] is JsonObject p)
            pad = new PosFunctionPad(ViewJson.Int(p["cols"]) ?? PosDesignLayout.PadCols, ViewJson.Int(p["rows"]) ?? PosDesignLayout.PadRows,
                ViewJson.Str(p["slot"]) ?? "", ViewJson.Bool(p["large"]) ?? false)
            {
                Keys = (p["keys"] as JsonObject ?? []).Where(k => k.Value is JsonObject)
                    .ToDictionary(k => k.Key, k => (ViewJson.Str(k.Value!["label"]), ViewJson.Str(k.Value!["icon"])), StringComparer.Ordinal),
            };
        return new PosScreenView(formFactor, resolved, pad);
    }

    /// <summary>Whether the element is on the screen: laid in a zone and not hidden.</summary>
    public bool Shows(string id) => (Resolved ?? Defaults).Placement.ContainsKey(id);

    /// <summary>The ids of a zone in their order; empty for a zone nothing is laid in.</summary>
    public IReadOnlyList<string> Ids(string zone) => (Resolved ?? Defaults).Zones.GetValueOrDefault(zone) ?? [];

    /// <summary>The commands of a zone with their state now.</summary>
    public IReadOnlyList<PosCommandState> Zone(string zone, PosCommandContext ctx) => PosScreenCommands.Zone(this, zone, ctx);

    /// <summary>
    /// The screen with its pad fitted: <paramref name="fitted"/>'s grid, the pad's ids kept only where
    /// <paramref name="allowed"/>, and with <paramref name="collapseRows"/> no more rows than those ids fill.
    /// </summary>
    public PosScreenView WithPad(PosFunctionPad fitted, Func<string, bool> allowed, bool collapseRows)
    {
        if (Resolved is null) return this;
        var ids = Ids("functionPad").Where(allowed).ToList();
        var rows = collapseRows ? Math.Clamp((int)Math.Ceiling(ids.Count / (double)Math.Max(1, fitted.Cols)), 1, fitted.Rows) : fitted.Rows;
        var zones = new Dictionary<string, IReadOnlyList<string>>(Resolved.Zones, StringComparer.Ordinal) { ["functionPad"] = ids };
        return new PosScreenView(FormFactor, Resolved with { Zones = zones }, fitted with { Rows = rows });
    }
}
