using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>
/// An unknown barcode at the till: whether the code may be given to an item, the checks and the body of a new item made
/// for it, and the risk events that creating one leaves.
/// </summary>
public static class PosBarcodeUnknown
{
    /// <summary>A risk journal entry the action leaves: its type, amount and detail.</summary>
    public sealed record RiskEvent(string Type, double Amount, string Detail);

    /// <summary>The VAT rates a new item can take where Russian marking rules apply (<c>none</c> is no VAT).</summary>
    public static IReadOnlyList<string> RuVatTokens { get; } = ["none", "0", "5", "7", "10", "20"];

    /// <summary>The highest price a new item may get at the till.</summary>
    public const double MaxPrice = 1_000_000;

    /// <summary>
    /// Why the code cannot be given to an item (<c>code</c>); null when it can: 4 to 64 visible characters, no spaces;
    /// under Russian marking a marking code (a GS1 DataMatrix, <c>01</c>… with 29 or more characters) is not an item's code.
    /// </summary>
    public static string? CodeRefusal(string? code, bool ruMarking)
    {
        var c = (code ?? "").Trim();
        if (c.Length is < 4 or > 64 || c.Any(ch => char.IsWhiteSpace(ch) || char.IsControl(ch) && ch != '\u001D')) return "code";
        if (ruMarking && (c.Contains('\u001D') || c.Length >= 29 && c.StartsWith("01", StringComparison.Ordinal))) return "code";
        return null;
    }

    /// <summary>
    /// Why a new item cannot be created (<c>offline</c>, <c>denied</c>, <c>code</c>, <c>invalid</c>); null when it can.
    /// <paramref name="categoryRefusal"/> is a refusal the category check already gave.
    /// </summary>
    public static string? NewItemRefusal(bool online, bool mayCreate, string? categoryRefusal, string code, string name, double price, bool ruMarking)
    {
        if (!online) return "offline";
        if (!mayCreate) return "denied";
        if (CodeRefusal(code, ruMarking) is { } c) return c;
        if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 120 || double.IsNaN(price) || price <= 0 || price > MaxPrice) return "invalid";
        return categoryRefusal;
    }

    /// <summary>
    /// Checks selling an unknown scanned code at a typed price: refused while the ticket is locked, for a code no item
    /// may carry (<see cref="CodeRefusal"/>), else the open-amount rules with the code on the risk event.
    /// </summary>
    public static DravaTra.Money.FreePrice.FreePriceVerdict EvaluateSellByPrice(DravaTra.Money.FreePrice.PosFreePriceSettings settings,
        DravaTra.Money.FreePrice.FreePriceOperator op, DravaTra.Controller.FreePriceOrder order, string? country, string? locationId,
        DravaTra.Money.FreePrice.OpenAmountInput input, string barcode, bool ruMarking)
    {
        if (order.Locked) return DravaTra.Money.FreePrice.FreePriceVerdict.Refused("order.locked");
        if (CodeRefusal(barcode, ruMarking && DravaTra.Scan.RuMarking.IsRuMarkingCountry(country)) is { } refusal)
            return DravaTra.Money.FreePrice.FreePriceVerdict.Refused(refusal);
        return DravaTra.Money.FreePrice.PosFreePrice.CheckOpenAmount(input with { Barcode = barcode.Trim(), RuMarking = ruMarking }, settings, op, locationId ?? "");
    }

    /// <summary>A price as typed ("12,50", "12.5"); NaN when it is not a number.</summary>
    public static double ParsePrice(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v : double.NaN;

    /// <summary>An operation id for creating the item: the time and a random part, so a retry of the same draft is recognised.</summary>
    public static string NewOpId(long unixMs) => "bnew-" + unixMs.ToString(CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>The item type a new item gets: goods in a shop, a dish elsewhere.</summary>
    public static string ItemTypeOf(string? businessType) => businessType is "retail" or "shop" or "grocery" ? "goods" : "dish";

    /// <summary>The body that asks the server to create the item with the code bound to it.</summary>
    public static JsonObject CreateBody(string ownerId, string locationId, string code, string name, double price, string? categoryId,
        string? vat, string? unit, string itemType, string opId, string? ticket) => new()
    {
        ["ownerId"] = ownerId,
        ["locationId"] = locationId,
        ["opId"] = opId,
        ["ticket"] = ticket,
        ["item"] = new JsonObject
        {
            ["name"] = name.Trim(),
            ["price"] = Math.Round(price, 2, MidpointRounding.AwayFromZero),
            ["categoryId"] = categoryId,
            ["vat"] = vat,
            ["unit"] = unit,
            ["itemType"] = itemType,
            ["barcodes"] = new JsonArray(code.Trim()),
            ["status"] = "active",
        },
    };

    /// <summary>What creating the item leaves: nothing for the cashier's own journal, and for the manager the new item with its price.</summary>
    public static (IReadOnlyList<RiskEvent> journal, IReadOnlyList<RiskEvent> manager) Effects(string name, double price, string code) =>
        ([], [new RiskEvent("menu_item_create", Math.Round(price, 2, MidpointRounding.AwayFromZero), name + " · " + code)]);

    /// <summary>The label of a VAT chip.</summary>
    public static string VatLabel(string token, PosBarcodeUnknownTexts texts) =>
        token == "none" ? texts.VatNone : PosBarcodeUnknownTexts.Fill(texts.VatRate, "rate", token);
}
