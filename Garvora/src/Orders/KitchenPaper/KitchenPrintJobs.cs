using System.Globalization;

namespace Garvora.Orders.KitchenPaper;

/// <summary>How a kitchen document goes to a printer given what the printer can do.</summary>
public static class KitchenPrintJobs
{
    /// <summary>The document to send, how many times to send it, and whether a rotation was dropped.</summary>
    public sealed record JobPlan(KitchenDocument Doc, int Repeat, bool RotateSkipped);

    /// <summary>Only several copies or a rotation depend on the printer.</summary>
    public static bool NeedsCaps(KitchenDocument doc) => doc.Copies > 1 || doc.Rotate != 0;

    /// <summary>
    /// Copies go in one job when the printer prints copies itself, else as repeated one-copy jobs; a rotation stays
    /// only on a printer that rotates. Unknown caps count as none.
    /// </summary>
    public static JobPlan Plan(KitchenDocument doc, KitchenPrinterCaps? caps)
    {
        var copies = caps?.Has("print.copies") == true;
        var rotate = doc.Rotate != 0 && caps?.Has("print.rotate") == true;
        var sent = new KitchenDocument(doc.Kind, doc.Width, doc.Codepage, copies ? doc.Copies : 1, doc.Rows)
        {
            Rotate = rotate ? doc.Rotate : 0,
        };
        return new JobPlan(sent, copies ? 1 : Math.Max(1, doc.Copies), doc.Rotate != 0 && !rotate);
    }

    /// <summary>The op id of the <paramref name="n"/>-th copy sent as its own job.</summary>
    public static string CopyOpId(string opId, int n) => opId + ":c" + n.ToString(CultureInfo.InvariantCulture);
}
