using Garvora.Orders.Bill;
using DravaTra.Paper;

namespace DravaTra.Money.Paper;

/// <summary>
/// One row of a paper's body: a text with an optional right-hand value, or, with
/// <see cref="Qty"/>, a name counted in the quantity column.
/// </summary>
public sealed record PaperItem(string Text, string Value = "", double? Qty = null);

/// <summary>
/// One row under the body. <see cref="Large"/> prints double size, <see cref="Bold"/> and
/// <see cref="Emph"/> bold, and <see cref="Word"/> marks a verdict word ("paid", "to pay"), whose
/// label prints in capitals.
/// </summary>
public sealed record PaperTotal(string Label, string Value,
    bool Large = false, bool Bold = false, bool Emph = false, bool Word = false);

/// <summary>
/// A paper as its layout gives it — title, subtitle, body rows, totals, an optional QR with its
/// caption — before it becomes printer lines.
/// </summary>
public sealed class PaperInput
{
    /// <summary>Large centred heading; "\n" separates its lines.</summary>
    public string Title { get; init; } = "";
    /// <summary>Centred lines under the title; "\n" separates them.</summary>
    public string? Subtitle { get; init; }
    public IReadOnlyList<PaperItem> Items { get; init; } = [];
    /// <summary>Null or empty prints no totals section.</summary>
    public IReadOnlyList<PaperTotal>? Totals { get; init; }
    /// <summary>Text of the QR code at the bottom; null prints none.</summary>
    public string? Qr { get; init; }
    /// <summary>Centred caption at the very bottom.</summary>
    public string? Footer { get; init; }

    /// <summary>
    /// The printer lines of this paper, top to bottom: title, subtitle, a rule, the body, a rule and
    /// the totals, the QR and the footer. An empty body is left out, unless
    /// <paramref name="nothingOpen"/> asks for it to show as a single "—". With
    /// <paramref name="codeVars"/>, the document's footer code (<see cref="PrintDocApplied.FooterCode"/>)
    /// prints last as a QR, each "{name}" in it replaced by its value.
    /// </summary>
    public PrintDocument Build(PrintDocApplied? ap, bool nothingOpen = false,
        IReadOnlyDictionary<string, string?>? codeVars = null)
    {
        var lines = new List<PrintLine>();
        foreach (var t in Split(Title))
            lines.Add(new PrintLine { Type = "text", Text = t, Align = "center", Bold = true, Size = 2 });
        foreach (var t in Split(Subtitle))
            lines.Add(new PrintLine { Type = "text", Text = t, Align = "center" });
        if (Items.Count > 0 || nothingOpen)
        {
            lines.Add(new PrintLine { Type = "rule" });
            foreach (var it in Items) lines.Add(Row(it));
            if (Items.Count == 0) lines.Add(new PrintLine { Type = "text", Text = "—", Align = "center" });
        }
        if (Totals is { Count: > 0 })
        {
            lines.Add(new PrintLine { Type = "rule" });
            foreach (var t in Totals)
                lines.Add(new PrintLine
                {
                    Type = "cols",
                    Left = t.Word ? OnlineOrderPaper.PaperUpper(t.Label) : t.Label,
                    Right = t.Value,
                    Bold = t.Bold || t.Emph,
                    Size = t.Large ? 2 : null,
                });
        }
        if (!string.IsNullOrEmpty(Qr))
        {
            lines.Add(new PrintLine { Type = "feed", Count = 1 });
            lines.Add(new PrintLine { Type = "qr", Code = Qr, Align = "center" });
        }
        foreach (var t in Split(Footer))
            lines.Add(new PrintLine { Type = "text", Text = t, Align = "center" });
        if (codeVars is not null && ap?.FooterCode(null) is { Length: > 0 } code)
            lines.Add(new PrintLine { Type = "qr", Code = Expand(code, codeVars), Align = "center" });
        return new PrintDocument(lines);
    }

    static PrintLine Row(PaperItem it)
    {
        var text = it.Qty is { } q ? $"{CourierSlipPaper.QtyText(q)} × {it.Text}" : it.Text;
        return it.Value.Length > 0
            ? new PrintLine { Type = "cols", Left = text, Right = it.Value }
            : new PrintLine { Type = "text", Text = text };
    }

    static IEnumerable<string> Split(string? s) =>
        string.IsNullOrEmpty(s) ? [] : s.Split('\n');

    static string Expand(string code, IReadOnlyDictionary<string, string?> vars) =>
        vars.Aggregate(code, (acc, v) => acc.Replace("{" + v.Key + "}", v.Value ?? "", StringComparison.Ordinal));
}
