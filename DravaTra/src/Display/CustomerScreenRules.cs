using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Display;

/// <summary>The thank-you after payment: whether it shows, for how long, and its own text (empty: the default).</summary>
public sealed record CustomerScreenThanks(bool On, int Seconds, string Text);

/// <summary>
/// A customer-screen section as it can be drawn: its revision, whether it is on, the ticket's blocks in order and
/// those hidden, the side of the ticket column, the text size, the idle screen (<c>mode</c>, <c>text</c>,
/// <c>images</c>, <c>intervalSec</c>, <c>video</c>), the thank-you, the theme (<c>pos</c>: the till's), the name shown
/// and whether lines show photos.
/// </summary>
public sealed record CustomerScreenConfig(int Rev, bool Enabled, IReadOnlyList<string> Order, IReadOnlyList<string> Hidden, string Side,
    string TextSize, JsonObject Idle, CustomerScreenThanks Thanks, string Theme, string Name, bool ItemImages);

/// <summary>Reading the site's customer-screen section (<c>customerScreen</c>, version 1) tolerantly.</summary>
public static class CustomerScreenRules
{
    public static IReadOnlyList<string> IdleModes { get; } = ["logo", "text", "images", "video"];

    /// <summary>
    /// The section cleaned: unknown blocks dropped, missing ones placed where they go by default, required ones never
    /// hidden, unknown side and size made the defaults, media kept only with http(s) addresses. Null for no section or
    /// a later version this till cannot read.
    /// </summary>
    public static CustomerScreenConfig? Sanitize(JsonObject? section)
    {
        if (section is null || PosDesignJson.Int(section["v"]) is > 1) return null;
        var order = new List<string>();
        foreach (var id in PosDesignJson.Strings(section["blocks"]?["order"]))
            if (CustomerScreenCatalog.Block(id) is { Orderable: true } && !order.Contains(id)) order.Add(id);
        var start = 0;
        foreach (var b in CustomerScreenCatalog.Blocks.Where(b => b.Orderable && !order.Contains(b.Id)))
        {
            var total = order.IndexOf("total");
            order.Insert(b.DefaultPlace switch
            {
                "start" => Math.Min(start++, order.Count),
                "beforeTotal" when total >= 0 => total,
                _ => order.Count,
            }, b.Id);
        }
        var listed = section["blocks"]?["hidden"] is JsonArray;
        var hidden = listed
            ? PosDesignJson.Strings(section["blocks"]?["hidden"]).Where(id => CustomerScreenCatalog.Block(id) is { Required: false }).Distinct().ToList()
            : [.. CustomerScreenCatalog.Blocks.Where(b => !b.Required && !b.DefaultOn).Select(b => b.Id)];
        var side = PosDesignJson.Str(section["layout"]?["side"]) is { } s && CustomerScreenCatalog.Sides.Contains(s) ? s : "full";
        var size = PosDesignJson.Str(section["text"]?["size"]) is { } z && CustomerScreenCatalog.TextSizes.Contains(z) ? z : "md";
        var seconds = Math.Clamp(PosDesignJson.Int(section["thanks"]?["seconds"]) ?? 5, 0, 30);
        var thanks = new CustomerScreenThanks(!hidden.Contains("thanks") && seconds > 0, seconds, Text(section["thanks"]?["text"], 80));
        return new CustomerScreenConfig(PosDesignJson.Int(section["rev"]) ?? 0, section["enabled"] is not JsonValue e || !e.TryGetValue(out bool on) || on,
            order, hidden, side, size, Idle(section["idle"] as JsonObject), thanks, PosDesignJson.Str(section["theme"]?["mode"]) ?? "pos",
            Text(section["name"], 60), PosDesignJson.IsTrue(section["layout"]?["itemImages"]));
    }

    /// <summary>The idle screen cleaned: a known mode, text up to 120 characters, up to 20 images, an interval of 3–60 s, a video with its poster.</summary>
    private static JsonObject Idle(JsonObject? idle)
    {
        var mode = PosDesignJson.Str(idle?["mode"]) is { } m && IdleModes.Contains(m) ? m : "logo";
        var clean = new JsonObject
        {
            ["mode"] = mode,
            ["text"] = Text(idle?["text"], 120),
            ["images"] = PosDesignJson.Array(PosDesignJson.Strings(idle?["images"]).Where(Web).Take(20)),
            ["intervalSec"] = Math.Clamp(PosDesignJson.Int(idle?["intervalSec"]) ?? 8, 3, 60),
        };
        if (PosDesignJson.Str(idle?["video"]?["url"]) is { } url && Web(url))
            clean["video"] = new JsonObject
            {
                ["url"] = url, ["posterUrl"] = PosDesignJson.Str(idle?["video"]?["posterUrl"]) is { } p && Web(p) ? p : null,
            };
        return clean;
    }

    /// <summary>Whether an address is one the screen may fetch: absolute http or https.</summary>
    public static bool Web(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp);

    private static string Text(JsonNode? n, int max) => PosDesignJson.Str(n)?.Trim() is { } t ? PosDesignJson.TakeCodePoints(t, max) : "";
}
