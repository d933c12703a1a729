using System.Text.Json.Nodes;

namespace DravaTra.Design.Model;

/// <summary>
/// The lists a design can set (the ticket's lines, open bills, receipts, tables, online orders): their fields, views,
/// sorts and densities, and how a saved choice resolves on a platform.
/// </summary>
public static class PosScreenLists
{
    /// <summary>A field of a list: required ones cannot be dropped, <see cref="Today"/> names the platforms that draw it (null: all), <see cref="On"/> whether it shows by default.</summary>
    public sealed record Field(string Id, bool Required = false, IReadOnlyList<string>? Today = null, bool On = true);

    /// <summary>A list: its fields, its views (the default per platform), its sorts (the first is the default).</summary>
    public sealed record Definition(string Id, IReadOnlyList<Field> Fields, IReadOnlyList<string> Views,
        IReadOnlyDictionary<string, string> Default, IReadOnlyList<string> Sorts);

    public static IReadOnlyList<string> Densities { get; } = ["compact", "normal", "comfortable"];

    public const string DefaultDensity = "normal";

    public static IReadOnlyList<Definition> All { get; } =
    [
        new("ticketLines", [new("qty", true), new("name", true), new("price", true), new("modifiers"), new("note"),
            new("course"), new("guest"), new("allergy"), new("prep", Today: ["windows"]), new("remove", On: false)],
            ["list"], Platform("list"), ["added", "course"]),
        new("openBills", [new("label", true), new("total"), new("timer"), new("kind"), new("current"), new("table", On: false)],
            ["list"], Platform("list"), ["feed", "label", "total", "opened"]),
        new("receipts", [new("number", true), new("total", true), new("issuedAt"), new("cashier"), new("table"),
            new("refundState"), new("pay", On: false)], ["list"], Platform("list"), ["newest", "oldest", "total"]),
        new("tables", [new("name", true), new("guests"), new("timer"), new("total"), new("waiter", On: false)],
            ["plan", "list"], Platform("plan"), ["plan", "name"]),
        new("onlineOrders", [new("type"), new("number", true), new("customer"), new("status"), new("paid"),
            new("handedOver"), new("scheduled")], ["list", "tiles"], Platform("list"), ["feed", "scheduled", "number"]),
    ];

    public static Definition? List(string listId) => All.FirstOrDefault(l => l.Id == listId);

    /// <summary>
    /// The list as saved (<paramref name="saved"/>: <c>{view, fields, sort, density}</c>) on <paramref name="platform"/>:
    /// a view the platform does not support (<paramref name="supported"/>, null: any) falls back to its default, unknown
    /// fields are dropped and required ones kept, an unknown sort or density takes the default; null for an unknown list.
    /// </summary>
    public static PosResolvedListView? Resolve(string listId, JsonObject? saved, string platform, IReadOnlyCollection<string>? supported)
    {
        if (List(listId) is not { } list) return null;
        var fallback = list.Default.GetValueOrDefault(platform) ?? list.Views.FirstOrDefault() ?? "list";
        var view = PosDesignJson.Str(saved?["view"]) is { } v && list.Views.Contains(v) && (supported is null || supported.Contains(v) || v == fallback)
            ? v : fallback;
        IReadOnlyList<string> fields;
        if (saved?["fields"] is JsonArray)
        {
            var known = PosDesignJson.Strings(saved["fields"]).Where(id => list.Fields.Any(f => f.Id == id)).Distinct(StringComparer.Ordinal).ToList();
            foreach (var f in list.Fields.Where(f => f.Required && !known.Contains(f.Id)).Reverse()) known.Insert(0, f.Id);
            fields = known;
        }
        else fields = [.. list.Fields.Where(f => f.On).Select(f => f.Id)];
        var sort = PosDesignJson.Str(saved?["sort"]) is { } s && list.Sorts.Contains(s) ? s : list.Sorts[0];
        var density = PosDesignJson.Str(saved?["density"]) is { } d && Densities.Contains(d) ? d : DefaultDensity;
        return new PosResolvedListView(view, fields, sort, density);
    }

    private static IReadOnlyDictionary<string, string> Platform(string view) =>
        new Dictionary<string, string>(StringComparer.Ordinal) { ["windows"] = view, ["web"] = view };
}
