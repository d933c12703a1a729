using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.Design.Model;
using System.Text.Json.Nodes;

namespace DravaTra.App.Design.ListMode;

public static class PosDesignListRules
{
    /// Sale zones whose rows are checked against their controls on screen.
    public static IReadOnlyList<string> FittedZones { get; } =
    [
        "menuBar",
        "ticketBar",
    ];

    public const string HiddenGroup = "hidden"; // the "not shown" group

    /// Every group of the listing: each sale zone the design names that carries elements
    /// or is a command slot, then the design's zones the catalog does not know, then "hidden".
    public static IReadOnlyList<PosDesignListGroup> Build(
        PosDesignEditRules r,   // viewed design (base + pending layer)
        Func<string, bool>? onScreen, Func<string, (double width, double height)?>? size, bool touch, double? dipPerMm)  // which controls carry dips + live geometry so a caption can flag the overflow
    {
        var groups = new List<PosDesignListGroup>();
        // Catalog sale zones come first, in catalog order, then zones only the design knows;
        // Distinct keeps the first occurrence, so a zone never appears twice.
        var zones = PosDesignCatalog.SaleZones.Select(z => z.Id)
            .Concat(r.Design.Zones.Keys.Where(k => PosDesignCatalog.Zone(k) == null)).Distinct(StringComparer.Ordinal)
            .Where(z => r.Design.Zones.ContainsKey(z) && (r.Order(z).Count > 0 || PosDesignEditRules.CommandZones.Contains(z))).ToList(); // a zone lists only when it carries elements; command-widget slots appear even while empty
        var overflow = r.Design.Pad?.Overflow ?? [];   // function elements the pad's row cap spilled
        foreach (var zone in zones)
        {
            var rows = new List<PosDesignListRow>();
            // Ids that Inspect cannot resolve get no row. The off-screen flag is raised only for
            // fitted zones, and only when a check is supplied.
            foreach (var id in r.Order(zone))
                if (r.Inspect(id) is { } s)
                    rows.Add(new PosDesignListRow(id, zone, true, s.Index, s.Count, s.Kind, s.Required, s.Money, s.Hide, s.Prev, s.Next, s.Moves,
                        onScreen != null && FittedZones.Contains(zone) && !onScreen(id),
                        overflow.Contains(id),
                        size?.Invoke(id) is { } wh
                            ? PosDesignFit.SmallMm(touch, dipPerMm, wh.width, wh.height, s.Money) : null));
            // A row that is both off-screen and spilled counts once. For example, with 5 rows, 1
            // off-screen and 1 different row spilled, the caption reads 3 of 5.
            int inView = rows.Count(x => !x.Overflow && !x.OverflowPad), placed = rows.Count; // count captions: showing/placed
            groups.Add(new PosDesignListGroup(zone, false, rows, new PosDesignZoneFitView(inView, placed)));
        }
        var hidden = new List<PosDesignListRow>();
        // Duplicate hidden ids yield a single row.
        foreach (var id in r.Design.Hidden.Distinct(StringComparer.Ordinal))
        {
            var el = PosDesignCatalog.Element(id);
            var show = ShowStep(r, id);
            // An element the catalog does not know is offered every command zone, unfiltered.
            var by = PosDesignEditRules.CommandZones.Where(z => el == null || PosDesignCatalog.SaleAllowsZone(el, z)).Select(z => new PosDesignMoveTarget(z, Probe(r, AddOp(id, z)), false)).ToList();
            hidden.Add(new PosDesignListRow(id, HiddenGroup, false, 0, 0,
                r.KindOf(id, el?.DefaultZone ?? HiddenGroup), el?.Required ?? false, el?.Money ?? false, show, PosDesignStep.None, PosDesignStep.None, by, false, false, null));
        }
        // Shown and placed are both the hidden count, so this group never reports a shortfall.
        groups.Add(new PosDesignListGroup(HiddenGroup, true, hidden, new PosDesignZoneFitView(hidden.Count, hidden.Count)));
        return groups;
    }

    /// A hidden element reappears in its default zone; when that placement would not take
    /// it, the first command zone that does is used instead. When none would, the step of
    /// the default placement is returned (disabled, with its reason).
    public static PosDesignStep ShowStep(PosDesignEditRules r, string id)
    {
        var def = PosDesignCatalog.Element(id)?.DefaultZone;
        // With no default zone, only the command zones are tried.
        var step = def == null ? PosDesignStep.None : Probe(r, AddOp(id, def));
        if (step.Enabled) return step;
        foreach (var zone in PosDesignEditRules.CommandZones)
        {
            var alt = Probe(r, AddOp(id, zone));
            if (alt.Enabled) return alt;
        }
        return step;
    }

    /// Adding INTO the pad keeps no index: it is a pad assignment at the end.
    public static JsonObject AddOp(string id, string zone) =>
        zone == "functionPad" ? PosDesignOp.PadAssign(id, int.MaxValue) : PosDesignOp.Add(id, zone);

    private static PosDesignStep Probe(PosDesignEditRules r, JsonObject op)
    {
        var err = r.Try(op);
        // A "noop" result gives no step at all; any other error keeps its reason on a disabled
        // step.
        return err == null
            ? new PosDesignStep(op, null)
            : err == "noop" ? PosDesignStep.None : new PosDesignStep(null, err);
    }

    // ---- presentation rows: one header per group, then its rows unless the group is collapsed ----

    public static IReadOnlyList<PosDesignListEntry> Entries(IReadOnlyList<PosDesignListGroup> groups, IReadOnlySet<string> collapsed)
    {
        var entries = new List<PosDesignListEntry>();
        for (int g = 0; g < groups.Count; g++)
        {
            entries.Add(new PosDesignListEntry(g, null));
            // The header is kept even when the group is collapsed, so the group stays reachable.
            if (collapsed.Contains(groups[g].Zone)) continue;
            foreach (var row in groups[g].Rows) entries.Add(new PosDesignListEntry(g, row));
        }
        return entries;
    }

    public static int IndexOf(IReadOnlyList<PosDesignListEntry> entries, IReadOnlyList<PosDesignListGroup> groups, string? key)
    {
        if (key == null) return -1;
        for (int i = 0; i < entries.Count; i++) if (Key(entries[i], groups) == key) return i;
        return -1;
    }

    public static string Key(PosDesignListEntry e, IReadOnlyList<PosDesignListGroup> groups) =>
        e.Row?.Id ?? "zone:" + groups[e.Group].Zone;

    /// First selectable row in a direction, from -1 when nothing is selected yet.
    public static int Step(int count, int at, int step)
    {
        if (count == 0) return -1;
        // With no selection, a negative step starts at the last row and any other step at the
        // first. Moves clamp rather than wrap: with count 4, moving from 3 by +1 stays at 3.
        return at < 0 ? (step < 0 ? count - 1 : 0) : Math.Clamp(at + step, 0, count - 1);
    }
}
