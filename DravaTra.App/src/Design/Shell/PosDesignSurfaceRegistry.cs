using System;
using System.Collections.Generic;
using System.Linq;
using DravaTra.App.Design.Blocks;

namespace DravaTra.App.Design.Shell;

/// <summary>
/// De selecteerbare oppervlakken en <b>catalogus-zones</b> die na elke renderpass
/// zijn gerapporteerd. Het register kent per oppervlak zijn vak, zijn zone en zijn
/// plaats in die zone, en biedt daarop hit-test en navigatie (<see cref="Next"/>,
/// <see cref="Near"/>).
/// <para>
/// <see cref="AutomationMap"/> leidt de automation-id's van de selecteerbare opdrachten af,
/// zodat er geen tweede tabel naast bewaard hoeft te worden.
/// </para>
/// </summary>
public sealed class PosDesignSurfaceRegistry
{
    private readonly List<PosDesignSurface> _items = [];
    private readonly Dictionary<string, PosDesignBox> _zones = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _zoneCounts = new(StringComparer.Ordinal);

    public IReadOnlyList<PosDesignSurface> Items => _items;

    /// <summary>
    /// De zone-rechthoeken die deze pass heeft gezien — ook wanneer een zone leeg
    /// is. <see cref="HitTest"/> gebruikt ze voor ruimte zonder oppervlak.
    /// </summary>
    public IReadOnlyDictionary<string, PosDesignBox> Zones => _zones;

    /// <summary>Container-automation-id → catalogus-zone.</summary>
    public static IReadOnlyDictionary<string, string> ZoneContainers { get; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["pos-cmd-menu-row"] = "menuBar",
        ["pos-cmd-ticket-row"] = "ticketBar",
        ["pos-function-pad"] = "functionPad",
    };

    public void Clear()
    {
        _items.Clear();
        _zones.Clear();
        _zoneCounts.Clear();
    }

    /// <summary>
    /// Registreert een oppervlak in zijn zone, met zijn volgnummer binnen die zone.
    /// Een leeg vak of een id die al geregistreerd is, wordt geweigerd.
    /// </summary>
    public bool Report(string id, string zone, PosDesignBox box, string? automationId)
    {
        // Rejecting here leaves the zone count and zone box untouched, so a duplicate id or an
        // empty box never takes an index.
        if (box.Empty || _items.Any(i => i.Id == id)) return false;
        // The index is zero-based and counts only accepted surfaces in that zone, so the third
        // surface in "menuBar" gets index 2.
        var index = CountIn(zone);
        _zoneCounts[zone] = index + 1;
        _items.Add(new PosDesignSurface(id, zone, index, box, automationId));
        // meerdere oppervlakken in dezelfde zone: de zone is hun vereniging
        _zones[zone] = _zones.TryGetValue(zone, out var ex) ? ex.Union(box) : box;
        return true;
    }

    /// <summary>Een zone zonder oppervlak in de zonekaart zetten.</summary>
    public void ReportZone(string zone, PosDesignBox box)
    {
        if (box.Empty) return;
        _zones[zone] = _zones.TryGetValue(zone, out var ex) ? ex.Union(box) : box;
    }

    /// <summary>Het aantal oppervlakken in een zone.</summary>
    public int CountIn(string zone) => _zoneCounts.GetValueOrDefault(zone);

    public PosDesignSurface? Find(string? id) => id is null ? null : _items.FirstOrDefault(i => i.Id == id);

    /// <summary>
    /// Het kleinste oppervlak dat het aangewezen punt omvat, met zijn zone; zonder
    /// oppervlak de kleinste zone die het punt omvat.
    /// </summary>
    public (PosDesignSurface? Surface, string? Zone) HitTest(double x, double y)
    {
        // The smallest area wins, so a surface nested in a larger one is hit first; equal areas
        // keep the earlier report.
        var hit = _items.Where(i => i.Box.Contains(x, y)).OrderBy(i => i.Box.W * i.Box.H).FirstOrDefault();
        if (hit is not null) return (hit, hit.Zone);
        // This is reached only when no surface contains the point, so empty space inside a zone
        // still resolves to that zone.
        var zone = _zones.Where(z => z.Value.Contains(x, y)).OrderBy(z => z.Value.W * z.Value.H).Select(z => z.Key).FirstOrDefault();
        return (null, zone);
    }

    /// <summary>Het volgende oppervlak, in de opgegeven volgorde of anders rendervolgorde, rondom.</summary>
    public string? Next(string? selected, int step, IReadOnlyList<string>? order = null)
    {
        // Ids in the given order that are not registered are dropped; registered ids it omits are
        // appended below in render order.
        var ids = (order is null ? _items.Select(i => i.Id) : order.Where(id => Find(id) is not null)).ToList();
        foreach (var item in _items) if (!ids.Contains(item.Id)) ids.Add(item.Id);
        if (ids.Count == 0) return null;
        // An unknown or null selection starts at the last id for a negative step and at the first
        // otherwise.
        var i = selected is null ? -1 : ids.IndexOf(selected);
        // The double modulo keeps negative steps in range: with 3 ids, index 0 and step -1 give
        // ((-1 % 3) + 3) % 3 = 2.
        return i < 0 ? (step < 0 ? ids[^1] : ids[0]) : ids[((i + step) % ids.Count + ids.Count) % ids.Count];
    }

    /// <summary>Het richtingen-pad: het dichtstbijzijnde oppervlak dat in die richting ligt.</summary>
    public string? Near(string? selected, PosDesignDirection dir)
    {
        var from = Find(selected);
        // Without a current surface, Left and Up start from the last surface and the other
        // directions from the first.
        if (from is null) return Next(null, dir is PosDesignDirection.Left or PosDesignDirection.Up ? -1 : 1);
        PosDesignSurface? best = null;
        var bestScore = double.MaxValue;
        foreach (var to in _items)
        {
            if (ReferenceEquals(to, from)) continue;
            var dx = to.Box.CenterX - from.Box.CenterX;
            var dy = to.Box.CenterY - from.Box.CenterY;
            var (along, across) = dir switch
            {
                PosDesignDirection.Left => (-dx, dy),
                PosDesignDirection.Right => (dx, dy),
                PosDesignDirection.Up => (-dy, dx),
                _ => (dy, dx),
            };
            // Centres less than half a unit ahead along the axis don't count as lying in that
            // direction.
            if (along <= 0.5) continue;
            // Sideways offset weighs double: along 10, across 3 scores 16 and beats along 4,
            // across 7, which scores 18.
            var score = along + 2 * Math.Abs(across);
            if (score < bestScore)
            {
                bestScore = score;
                best = to;
            }
        }

        // When nothing lies in that direction, the selection stays where it is.
        return best?.Id ?? from.Id;
    }

    /// <summary>Zet een PascalCase-id om naar kebab-case.</summary>
    public static string Kebab(string id) => string.Concat(id.Select((ch, i) => char.IsUpper(ch) ? (i > 0 ? "-" : "") + char.ToLowerInvariant(ch) : ch.ToString()));

    /// <summary>De gebruiksnaam van een opdracht-knop (de <c>pos-cmd-</c>-ruimte).</summary>
    public static string CommandAutomationId(string id) => "pos-cmd-" + Kebab(id);

    /// <summary>De gebruiksnaam van een (niet-opdracht) element — de <c>pos-dm-el-</c>-ruimte.</summary>
    public static string ElementId(string id) => "pos-dm-el-" + Kebab(id);

    /// <summary>De gebruiksnaam van een catalogus-zone.</summary>
    public static string ZoneId(string zone) => "pos-dm-zone-" + Kebab(zone);

    /// <summary>De gebruiksnaam van de telling van een zone.</summary>
    public static string ZoneCountId(string zone) => "pos-dm-zone-count-" + Kebab(zone);

    /// <summary>
    /// Gebruiksnaam → (scherm, opdracht) voor elke selecteerbare opdracht, aangevuld met
    /// de aliassen waarvan de opdracht selecteerbaar is. De eerste vermelding van een
    /// naam wint.
    /// </summary>
    public static IReadOnlyDictionary<string, (string Screen, string CommandId)> AutomationMap(IEnumerable<(string Screen, string CommandId)> selectable)
    {
        var commandNames = new Dictionary<string, (string Screen, string CommandId)>(StringComparer.Ordinal);
        // The first screen that lists a command keeps its name; later screens with the same
        // command are ignored.
        foreach (var (screen, command) in selectable) commandNames.TryAdd(CommandAutomationId(command), (screen, command));
        var commandByKind = selectable.GroupBy(s => s.CommandId, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First().Screen, StringComparer.Ordinal);
        foreach (var (name, key) in PosDesignBlockRules.Aliases)
        {
            // An alias is added only when its command is selectable, and never replaces a name
            // already taken.
            if (commandByKind.TryGetValue(key, out var screen)) commandNames.TryAdd(name, (screen, key));
        }
        return commandNames;
    }
}
