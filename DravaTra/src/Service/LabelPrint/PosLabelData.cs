using System.Globalization;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Print.Label;
using Garvora.Print.Render;
using Garvora.UI;

namespace DravaTra.Service.LabelPrint;

/// <summary>What a product's label prints: its shelf price, what the menu adds, and the label's formatted fields.</summary>
public static class PosLabelData
{
    /// <summary>
    /// The shelf price: the one set by hand for the product, else the menu's selling price, else the catalog price
    /// (stale: nothing on sale confirms it).
    /// </summary>
    public static ShelfPrice Resolve(LabelProduct p, CdnMenuItem? menuItem) =>
        p.ShelfPrice is { } own ? new ShelfPrice(own, true, false)
        : menuItem is { } m ? new ShelfPrice(m.Price, false, false)
        : new ShelfPrice(p.Price, false, p.Price is not null);

    /// <summary>The menu's name, register code and weighing for the product (its own when it is not on the menu).</summary>
    public static PriceTagCatalogFacts FactsOf(LabelProduct p, CdnMenuItem? menuItem) =>
        new(menuItem?.Name is { Length: > 0 } n ? n : null,
            menuItem?.PosCode is { Length: > 0 } c ? c : p.Sku,
            menuItem?.SoldByWeight == true || p.Unit is "kg" or "g" or "l" or "ml" && p.UnitValue is null);

    /// <summary>The price the tag shows: the promo price when one is given and lower, else the shelf price.</summary>
    public static double? TagPrice(LabelProduct p, ShelfPrice shelf, double? promo) =>
        promo is { } pr && (shelf.Price is not { } sp || pr < sp) ? pr : shelf.Price;

    /// <summary>The label's fields for the settings (fields switched off stay null), dated <paramref name="now"/>.</summary>
    public static LabelData Build(PosLabelInput input, PosLabelSettings s, PosLabelContext ctx, DateTime now)
    {
        var p = input.Product;
        var f = s.Fields;
        var t = ctx.Texts;
        var priced = s.Template != LabelTemplate.Warehouse && f.Price;
        var promo = s.Template == LabelTemplate.Price && s.PriceTag.Promo;
        var price = TagPrice(p, input.Price, promo ? input.PromoPrice : null);
        var barcode = p.Barcode is { Length: > 0 } b ? b : s.AutoInternalBarcode ? InternalBarcode(p.Id) : null;
        return new LabelData
        {
            Name = f.Name ? input.Facts.Name ?? p.DisplayName(ctx.Locale) : null,
            Price = priced && price is { } v ? Money(v, ctx) : null,
            OldPrice = priced && promo && price < input.Price.Price ? Money(input.Price.Price!.Value, ctx) : null,
            PricePer = priced && s.PriceTag.UnitPrice && price is { } pv ? PerUnit(pv, p, ctx) : null,
            Offer = promo && s.PriceTag.PromoText.Trim() is { Length: > 0 } o ? o : null,
            Barcode = f.Barcode ? barcode : null,
            Code = f.BarcodeText || s.Template == LabelTemplate.Warehouse ? input.Facts.Code : null,
            Qr = f.Qr ? barcode ?? input.Facts.Code ?? p.Id : null,
            Unit = f.Unit ? UnitText(p, t) : null,
            Category = f.Category ? t.CategoryName(p.Category) : null,
            Storage = f.Storage ? t.StorageName(p.Storage) : null,
            Expiry = f.Expiry && !input.Tracked && p.ShelfLifeDays is { } d
                ? PosLabelPrintTexts.Fill(t.ExpiryLine, "date", Day(now.Date.AddDays(d))) : null,
            PackedDate = f.PackedDate
                ? PosLabelPrintTexts.Fill(t.PackedLine, "date", input.Weighed ? Day(now) + " " + now.ToString("HH:mm", CultureInfo.InvariantCulture) : Day(now))
                : null,
            Supplier = f.Supplier ? p.Supplier : null,
        };
    }

    /// <summary>An in-store EAN-13 (prefix 2) from the product id: the same id always gives the same code.</summary>
    public static string InternalBarcode(string id)
    {
        var hash = 0u;
        foreach (var ch in id) hash = unchecked(hash * 31 + ch);
        var body = "2" + (hash % 100_000_000_000u).ToString("D11", CultureInfo.InvariantCulture);
        var sum = 0;
        for (var i = 0; i < 12; i++) sum += (body[i] - '0') * (i % 2 == 0 ? 1 : 3);
        var code = body + ((10 - sum % 10) % 10).ToString(CultureInfo.InvariantCulture);
        return Barcodes.CheckDigitOk(code) ? code : body;
    }

    private static string? PerUnit(double price, LabelProduct p, PosLabelContext ctx)
    {
        if (p.UnitValue is not { } size || size <= 0) return null;
        var (perKgOrL, unit) = p.Unit switch
        {
            "g" => (price / size * 1000, ctx.Texts.UnitKg),
            "kg" => (price / size, ctx.Texts.UnitKg),
            "ml" => (price / size * 1000, ctx.Texts.UnitL),
            "l" => (price / size, ctx.Texts.UnitL),
            _ => (double.NaN, ""),
        };
        return double.IsFinite(perKgOrL) ? Money(perKgOrL, ctx) + " / " + unit : null;
    }

    private static string UnitText(LabelProduct p, PosLabelPrintTexts t)
    {
        var word = t.UnitWord(p.Unit);
        return p.UnitValue is { } v ? v.ToString("0.###", CultureInfo.CurrentCulture) + " " + word : word;
    }

    private static string Money(double v, PosLabelContext ctx) => BillMoney.Format(v, ctx.Currency);

    private static string Day(DateTime d) => d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
}
