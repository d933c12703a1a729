using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>A kitchen paper ready for the bridge: its kind, width, codepage, copies and rows.</summary>
public sealed class KitchenDocument(string kind, int width, string? codepage, int copies, IReadOnlyList<KitchenDocument.Row> rows)
{
    /// <summary>A printed row: text, bold, double size, centred; a null text is a separator rule.</summary>
    public sealed record Row(string? Text, bool Bold = false, bool Big = false, bool Center = false);

    /// <summary><c>kitchen.ticket</c>, <c>kitchen.reprint</c>, <c>kitchen.order-copy</c>, <c>kitchen.expo</c>.</summary>
    public string Kind { get; } = kind;
    public int Width { get; } = width;
    public string? Codepage { get; } = codepage;
    public int Copies { get; } = copies;
    public IReadOnlyList<Row> Rows { get; } = rows;
    /// <summary>Rotation in degrees the printer applies (0: none).</summary>
    public int Rotate { get; init; }

    /// <summary>The document as the bridge's print body carries it.</summary>
    public JsonObject ToJson()
    {
        var rows = new JsonArray();
        foreach (var r in Rows)
        {
            if (r.Text is null) { rows.Add(new JsonObject { ["t"] = "rule" }); continue; }
            var o = new JsonObject { ["t"] = "text", ["text"] = r.Text };
            if (r.Bold) o["bold"] = true;
            if (r.Big) o["big"] = true;
            if (r.Center) o["align"] = "center";
            rows.Add(o);
        }
        var doc = new JsonObject { ["kind"] = Kind, ["width"] = Width, ["copies"] = Copies, ["rows"] = rows };
        if (Codepage is not null) doc["codepage"] = Codepage;
        if (Rotate != 0) doc["rotate"] = Rotate;
        return doc;
    }
}
