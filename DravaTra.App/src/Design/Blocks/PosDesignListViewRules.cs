/*
 * Turns the state of one screen list into design-draft commands for the list view sheet. Now
 * resolves the current view from the design's "lists" node for this platform. Each builder copies
 * that view with one change and wraps the whole copy in a single setListView op. Fields, Views,
 * Sorts and Densities return entries that carry the op leading to that state, or null where the
 * entry is current or the step is not allowed. An unknown list id gives empty results everywhere
 * except Densities.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.App.Design.Commands;
using DravaTra.App.Ui;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Blocks;

// What a rule says about one list on this platform (`PosScreenLists` resolves the Today fold).
public static class PosDesignListViewRules
{
    public const string Platform = "windows"; // the runtime's `pos-platform` vocabulary, not a formatting value.

    /// <summary>
    /// A missing entry, or one that is not a JSON object, reaches Resolve as null.
    /// </summary>
    public static PosResolvedListView Now(PosScreenDesign d, string listId, IReadOnlyCollection<string> supported)
        => PosScreenLists.Resolve(listId, d.Design["lists"]?[listId] as JsonObject, Platform, supported);

    // The whole view is one command.
    public static JsonObject Op(string listId, PosResolvedListView v) => new()
    {
        ["op"] = "setListView", ["list"] = listId, ["view"] = v.View,
        ["fields"] = PosDesignJson.Array(v.Fields), ["sort"] = v.Sort, ["density"] = v.Density,
    };

    // Clears the override entirely (the list reads the base rule again).
    public static JsonObject Reset(string listId) => new()
    {
        ["op"] = "setListView", ["list"] = listId, ["reset"] = true,
    };

    // Fields in order, then the unshown ones. `null` where a step is not possible: a required
    // field cannot be dropped, and the unshown ones are not reordered.
    public static IReadOnlyList<PosDesignListField> Fields(string listId, PosResolvedListView now)
    {
        // An unknown list id gives no fields.
        var list = PosScreenLists.List(listId);
        if (list == null) return [];

        // A field is drawable when it has no Today restriction or its Today set includes
        // "windows".
        var drawable = list.Fields.Where(f => f.Today == null || f.Today.Contains(Platform)).ToList();
        // on keeps the view's order, and only its drawable fields. Fields that are not drawable
        // stay in now.Fields, so every op carries them along.
        var on = now.Fields.Where(id => drawable.Any(f => f.Id == id)).ToList();

        var result = new List<PosDesignListField>();
        for (var i = 0; i < on.Count; i++)
        {
            var field = drawable.First(f => f.Id == on[i]);
            var shownAfter = on.Where(x => x != field.Id).ToList();
            // Up and down swap with the neighbour in on, not in now.Fields. So with now.Fields [a,
            // x, b], where x is not drawable, moving b up gives [b, x, a].
            result.Add(new PosDesignListField(field.Id, true, field.Required,
                field.Required ? null : Op(listId, now with { Fields = now.Fields.Where(x => x != field.Id).ToList() }),
                i > 0 ? Op(listId, now with { Fields = Swap(now.Fields, field.Id, on[i - 1]) }) : null,
                i < on.Count - 1 ? Op(listId, now with { Fields = Swap(now.Fields, field.Id, on[i + 1]) }) : null));
        }
        // Each unshown drawable field is offered with an op that appends it to the end of the
        // view.
        foreach (var f in drawable.Where(f => !on.Contains(f.Id)))
            result.Add(new PosDesignListField(f.Id, false, f.Required,
                Op(listId, now with { Fields = [.. now.Fields, f.Id] }), null, null));
        return result;
    }

    private static List<string> Swap(IReadOnlyList<string> fields, string a, string b)
    {
        var l = fields.ToList(); var ia = l.IndexOf(a); var ib = l.IndexOf(b);
        // If either id is missing, the list comes back unchanged.
        if (ia >= 0 && ib >= 0) (l[ia], l[ib]) = (l[ib], l[ia]);
        return l;
    }

    public static IReadOnlyList<PosDesignChoice> Views(string listId, PosResolvedListView now, IReadOnlyCollection<string> supported)
    {
        var list = PosScreenLists.List(listId);
        if (list == null) return [];
        // The default view is the platform's entry if there is one, else the first view, else
        // "list". It is always offered, even when not in supported.
        var dflt = list.Default.GetValueOrDefault(Platform) ?? list.Views.FirstOrDefault() ?? "list";
        // The current view is marked current and gets no op.
        return [.. list.Views.Where(v => v == dflt || supported.Contains(v))
            .Select(v => new PosDesignChoice(v, v == now.View ? null : Op(listId, now with { View = v }), v == now.View))];
    }

    public static IReadOnlyList<PosDesignChoice> Sorts(string listId, PosResolvedListView now)
    { var list = PosScreenLists.List(listId); return list == null ? [] : [.. list.Sorts.Select(s => new PosDesignChoice(s, s == now.Sort ? null : Op(listId, now with { Sort = s }), s == now.Sort))]; }

    public static IReadOnlyList<PosDesignChoice> Densities(string listId, PosResolvedListView now)
        => [.. PosScreenLists.Densities.Select(d => new PosDesignChoice(d, d == now.Density ? null : Op(listId, now with { Density = d }), d == now.Density))];
}
