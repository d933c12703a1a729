using System.Collections.Generic;
using System.Linq;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>Чертёж одного отдельного окна: зоны с порядком и спрятанные, плюс макет для его лиц.
/// Это срез ведерка, открытого раскладчику, — не хранимый файл, и не <see cref="PosScreenDesign"/>,
/// у которого слой один: у сервисного окна их три, и каждый идёт к своей команде.</summary>
public sealed record PosWindowPlan(
    string Window,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Zones,
    IReadOnlySet<string> Hidden,
    PosScreenDesign? Looks,
    bool Arranged)
{
    /// <summary>Все распределённые по зонам ids (запись в чертёж — сохранить порядок зон).</summary>
    public IReadOnlySet<string> Laid { get; init; } = new HashSet<string>(System.StringComparer.Ordinal);

    /// <summary>
    /// An unknown zone gives an empty order, never null.
    /// </summary>
    public IReadOnlyList<string> Order(string zone) => Zones.GetValueOrDefault(zone) ?? System.Array.Empty<string>();

    /// <summary>
    /// An id counts as shown unless it is in Hidden, even if no zone lists it.
    /// </summary>
    public bool Shown(string id) => !Hidden.Contains(id);

    /// <summary>Зона, в которой лежит <paramref name="id"/>, — или <c>null</c>, если он не в сетке зон.</summary>
    public string? ZoneOf(string id)
    {
        // If an id sits in more than one zone, the first zone in dictionary enumeration order
        // wins.
        foreach (var (zone, ids) in Zones)
            if (ids.Contains(id))
                return zone;
        return null;
    }

    /// <summary>
    /// Returns null when the plan has no Looks.
    /// </summary>
    public PosButtonLook? Look(string id) => Looks?.Look(id);
}
