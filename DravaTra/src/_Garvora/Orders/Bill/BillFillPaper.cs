using DravaTra.Money;

namespace Garvora.Orders.Bill;

/// <summary>
/// The pre-check's own header and footer blocks, when the document turns them on: a heading with the
/// "not a fiscal document" caption on top, and at the bottom a closing line where the branding prints none
/// of its own, then the caption again.
/// </summary>
public static class BillFillPaper
{
    /// <summary>Whether the document turns on its header (<c>billHeader</c>) and footer (<c>billFooter</c>) blocks.</summary>
    public static (bool Title, bool Footer) Blocks(PrintDocApplied ap) => (ap.Block("billHeader", false), ap.Block("billFooter", false));

    /// <summary>How many footer lines the branding already prints for the channel, unless the document turns the branding lines off.</summary>
    public static int FooterCount(ReceiptBranding branding, string? channel, PrintDocApplied ap) =>
        ap.Block("brandingLines", true) ? branding.LinesFor(channel).Count(l => !string.IsNullOrWhiteSpace(l)) : 0;

    public static PrintDocument Apply(PrintDocument doc, PrintDocApplied ap, string notFiscal, int footerCount, string? lang)
    {
        var (title, footer) = Blocks(ap);
        var lines = doc.Lines.ToList();
        if (title && !lines.Take(3).Any(l => l.Text == notFiscal))
            lines.Insert(0, new PrintLine { Type = "text", Text = notFiscal, Align = "center", Bold = true });
        if (footer)
        {
            lines.Add(new PrintLine { Type = "feed", Count = 1 });
            if (footerCount == 0)
                lines.Add(new PrintLine { Type = "text", Text = PaperWords.Pick(lang, "Thank you!", "Спасибо!", "გმადლობთ!"), Align = "center" });
            lines.Add(new PrintLine { Type = "text", Text = notFiscal, Align = "center" });
        }
        return doc with { Lines = lines };
    }
}
