using System.Globalization;
using DravaTra.Print;
using Garvora.Print.Bridge;

namespace Garvora.Orders.Bill;

/// <summary>How a location's document settings steer a guest paper: its printer, its font on the paper, and its copies.</summary>
public static class PrintDocPaper
{
    /// <summary>
    /// The printer of the paper. A printer picked for this print (<paramref name="fiscal"/> set: a pick was made,
    /// the fiscal register included; <paramref name="remembered"/> is it, null meaning by role) stands. Otherwise
    /// the document's settings decide: its register, else its printer; without them the register's
    /// <paramref name="fallback"/>.
    /// </summary>
    public static PrinterTarget? Target(PrintDocApplied ap, bool fiscal, PrinterTarget? remembered, PrinterTarget? fallback)
    {
        if (fiscal) return remembered;
        if (ap.Resolved && ap.Fiscal is { } kkt) return new PrinterTarget(kkt.DeviceId ?? "", kkt.BridgeId, kkt.Name) { Fiscal = true };
        if (ap.Resolved && ap.Printer is { } own) return own;
        return remembered ?? fallback;
    }

    /// <summary>The register a fiscal target names; a target without a device leaves the choice to the location.</summary>
    public static FiscalPrintTarget FiscalOf(PrinterTarget? target) =>
        new(string.IsNullOrEmpty(target?.DeviceId) ? null : target.DeviceId, target?.BridgeId, target?.Name);

    /// <summary>
    /// The paper as the settings print it: a small font or font B widens the line by a third (42 → 56 characters)
    /// where the printer has that font (unknown caps count as having it). The register prints in its own font.
    /// </summary>
    public static PrintDocument Decorate(PrintDocument doc, PrintDocApplied ap, bool fiscal, PrintDocPrinterCaps? caps)
    {
        if (!ap.Resolved || fiscal) return doc;
        var small = ap.FontSize == "small" && caps?.SmallFont != false || ap.FontFace == "b" && caps?.FontB != false;
        return small ? doc with { Width = (doc.Width ?? 42) * 4 / 3 } : doc;
    }

    /// <summary>
    /// Prints the settings' copies (1–5), each under its own op id (<c>opId</c>, <c>opId:c2</c>, …) so a repeat
    /// does not print twice. Further copies go only after the first came out; the first copy's outcome is the answer.
    /// </summary>
    public static async Task<PrecheckOutcome> PrintCopiesAsync(PrintDocApplied ap, string opId, Func<string, Task<PrecheckOutcome>> print)
    {
        var first = await print(opId).ConfigureAwait(false);
        if (first is PrecheckOutcome.Failed) return first;
        for (var n = 2; n <= Math.Clamp(ap.Copies, 1, 5); n++)
            await print(opId + ":c" + n.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
        return first;
    }
}
