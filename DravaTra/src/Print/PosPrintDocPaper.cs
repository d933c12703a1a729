using System.Text.Json.Nodes;
using Garvora.Orders.Bill;

namespace DravaTra.Print;

/// <summary>Resolved document settings as a guest paper applies them.</summary>
public static class PosPrintDocPaper
{
    /// <summary>
    /// The paper settings of a resolved document. A <c>group</c> printer prints on the group's first printer from
    /// the file's appearance (<c>printerGroups</c>); a code placed at the bottom (for <paramref name="channel"/> when
    /// it has its own) becomes the footer code.
    /// </summary>
    public static PrintDocApplied FromResolved(PrintDocResolved resolved, JsonObject file, string? channel = null)
    {
        var eff = resolved.Effective;
        var json = eff.ToJson();
        var p = eff.Printer;
        PrinterTarget? printer = p.Mode switch
        {
            "device" when p.DeviceId is { } id => new PrinterTarget(id, p.BridgeId, p.Name),
            "group" => PrinterGroups.ParseAppearance((file["appearance"] as JsonObject)?.ToJsonString())
                .FirstOrDefault(g => g.Id == p.GroupId)?.Printers.FirstOrDefault(),
            _ => null,
        };
        var codes = (channel is null ? null : json["byChannel"]?[channel]?["codes"] as JsonArray) ?? json["codes"] as JsonArray;
        var footer = codes?.OfType<JsonObject>().FirstOrDefault(c => PrintDocEffective.Str(c["place"]) == "bottom");
        return new PrintDocApplied(resolved.Kind)
        {
            Resolved = true,
            Enabled = eff.Enabled,
            Copies = eff.Copies,
            FontSize = eff.Font.Size,
            FontFace = eff.Font.Face,
            Blocks = (json["blocks"] as JsonObject)?.Where(b => PrintDocEffective.Bool(b.Value) is not null)
                .ToDictionary(b => b.Key, b => PrintDocEffective.Bool(b.Value)!.Value) ?? new Dictionary<string, bool>(),
            FooterCodeText = footer is null ? null : PrintDocEffective.Str(footer["value"]),
            Printer = printer,
            Fiscal = p.Mode == "fiscal" ? new FiscalPrintTarget(p.DeviceId, p.BridgeId, p.Name) : null,
            LangPrimary = eff.Lang.Primary,
            LangSecond = eff.Lang.Second,
        };
    }

    /// <summary>
    /// The paper's languages under the document's settings: first the location's paper language (else the cashier's)
    /// or the cashier's own; second the guest's language or none. Without settings the bill's languages stand.
    /// </summary>
    public static ReceiptLang.Langs Langs(PrintDocApplied ap, ReceiptLang.Langs bill, string? locationLang, string locale, string? guestLang, string? secondLang)
    {
        if (!ap.Resolved) return bill;
        var primary = ap.LangPrimary switch
        {
            "location" => string.IsNullOrWhiteSpace(locationLang) ? locale : locationLang,
            "ui" => locale,
            _ => bill.Primary,
        };
        var second = ap.LangSecond switch
        {
            "guest" => string.IsNullOrWhiteSpace(guestLang) ? secondLang : guestLang,
            "none" => null,
            _ => bill.Second,
        };
        return new ReceiptLang.Langs(primary, string.IsNullOrWhiteSpace(second) || string.Equals(second, primary, StringComparison.OrdinalIgnoreCase) ? null : second);
    }
}
