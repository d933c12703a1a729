/*
 * Computes an order's bill in integer minor units from a JSON order. BillTotalMinor sums the
 * prices of active items, works out the check discount and the coupon, and runs OrderTotalMinor
 * once to get the base and service charge that feed the flat-rate tax. It then runs
 * OrderTotalMinor again with tax, tip, delivery and packaging added, subtracts gift-card
 * redemptions and clamps the result at zero. Major-unit amounts go through
 * PaperMoney.ToMinorUnits, while fields already in minor units are only rounded.
 */
using System.Text.Json.Nodes;
using Garvora.Core;

namespace DravaTra.Paper;

/// <summary>
/// Total order bill, integer minor units. Skips cancelled and rejected items.
/// </summary>
public static class OrderBillTotal
{
    /// <summary>
    /// ServiceBase holds the subtotal left after the check discount and coupon, and BillTotalMinor
    /// uses it as the tax base.
    /// </summary>
    private readonly record struct Totals(double ServiceBase, double ServiceCharge, double Total);

    /// <summary>
    /// NaN, infinities, zero and negatives become 0, and positive values are rounded with Js.Round.
    /// </summary>
    private static double NonNegInt(double v) => double.IsFinite(v) && v > 0 ? Js.Round(v) : 0;

    /// <summary>
    /// Converts only a positive, finite major-unit amount; anything else yields 0.
    /// </summary>
    private static double Minor(double major, string cur) => double.IsFinite(major) && major > 0 ? PaperMoney.ToMinorUnits(major, cur) : 0;

    public static long ItemsSubtotalMinor(JsonObject order, string cur)
    {
        var eu = 0.0;
        if (Js.At(order, "items") is JsonArray items)
            foreach (JsonNode? it in items)
            {
                var item = it as JsonObject;
                // Missing workflowStatus counts as active.
                var ws = Js.Truthy(Js.At(item, "workflowStatus")) ? (Js.RawString(Js.At(item, "workflowStatus")) ?? Js.At(item, "workflowStatus")!.ToJsonString()).ToLowerInvariant() : "";
                if (ws == "cancelled" || ws == "rejected") continue;
                var t = Js.Number(item, "totalPrice");
                // Non-finite totals are left out of the sum.
                if (double.IsFinite(t)) eu += t;
            }
        // Prices are summed in major units and converted once, so rounding happens on the total,
        // not per item.
        return PaperMoney.ToMinorUnits(eu, cur);
    }

    /// <summary>True when the order carries a check-discount rule.</summary>
    public static bool HasCheckDiscount(JsonObject order) => Js.At(order, "checkDiscount") is JsonObject;

    /// <summary>Check-discount value in integer minor units; rule absent or value &lt;=0 yields 0.</summary>
    public static double CheckDiscountMinor(JsonObject? rule, double itemsSubtotalMinor, string cur)
    {
        var subtotal = NonNegInt(itemsSubtotalMinor);
        if (rule is null || subtotal <= 0) return 0;
        var val = Js.Number(rule, "value");
        if (!double.IsFinite(val) || val <= 0) return 0;
        var type = Js.RawString(Js.At(rule, "type"));
        double raw;
        // Percent is capped at 100, so subtotal 2500 with value 10 gives 250.
        if (type == "pct") raw = Js.Round(subtotal * Math.Min(100, val) / 100);
        else if (type == "amount") raw = PaperMoney.ToMinorUnits(val, cur);
        else raw = 0;
        // Clamps to 0..subtotal, so an amount rule can never exceed the items subtotal.
        return Math.Min(subtotal, Math.Max(0, raw));
    }

    private static double ServiceChargeMinor(JsonObject? rule, double baseMinor, string cur)
    {
        if (rule is null || !Js.IsTrue(Js.At(rule, "enabled"))) return 0;
        var val = Js.Number(rule, "value");
        if (!double.IsFinite(val) || val <= 0) return 0;
        if (!double.IsFinite(baseMinor) || baseMinor <= 0) return 0;
        // Base 2000 at 12.5 percent gives 250; any other type treats value as a flat major-unit
        // fee.
        return Js.RawString(Js.At(rule, "type")) == "percentage" ? Js.Round(baseMinor * val / 100) : PaperMoney.ToMinorUnits(val, cur);
    }

    private static Totals OrderTotalMinor(string cur, double itemsSubtotalMinor, double checkMinor, double couponMinor, JsonObject? serviceRule, double taxMinor = 0, double tipMinor = 0, double deliveryMinor = 0, double packagingMinor = 0)
    {
        var subtotal = NonNegInt(itemsSubtotalMinor);
        var discount = Math.Min(subtotal, NonNegInt(checkMinor));
        // Check discount plus coupon are capped together: subtotal 2500, check 300, coupon 500
        // gives 800, leaving afterCheck 1700; check 2000 with coupon 1000 caps at 2500, leaving 0.
        var total = Math.Min(subtotal, discount + NonNegInt(couponMinor));
        var afterCheck = subtotal - total;
        var couponApplied = total > 0 ? Js.Round(total) : 0;
        var serviceBase = Math.Max(0, Js.Round(subtotal) - couponApplied);
        var serviceCharge = ServiceChargeMinor(serviceRule, serviceBase, cur);
        var packaging = NonNegInt(packagingMinor);
        // Extras are clamped to non-negative before adding, so a bad tip or fee cannot lower the
        // total.
        var orderTotal = afterCheck + serviceCharge + NonNegInt(taxMinor) + NonNegInt(tipMinor) + NonNegInt(deliveryMinor) + packaging;
        return new Totals(afterCheck, serviceCharge, orderTotal);
    }

    // Free shipping comes from the coupon snapshot when there is no check discount,
    // otherwise from any of the applied coupons.
    public static bool FreeShipping(JsonObject order)
    {
        if (!HasCheckDiscount(order) && Js.At(order, "couponSnapshot") is JsonObject snap) return Js.IsTrue(Js.At(snap, "freeShipping"));
        return Js.At(order, "coupons") is JsonArray arr && arr.Any(c => Js.IsTrue(Js.At(c as JsonObject, "freeShipping")));
    }

    public static double DeliveryFeeMinor(JsonObject order, string cur)
    {
        if (FreeShipping(order)) return 0;
        var shipping = Js.At(order, "shipping");
        // A shipping object gives feeMinor, already in minor units; otherwise delivery.fee is read
        // in major units and converted.
        if (shipping is JsonObject || shipping is JsonArray) return Js.Round(Js.Num(shipping as JsonObject, "feeMinor"));
        return Minor(Js.Num(Js.At(order, "delivery") as JsonObject, "fee"), cur);
    }

    public static double PackagingMinor(JsonObject order)
    {
        if (Js.At(order, "packagingFee") is not JsonObject feeObj) return 0;
        var amountMinor = Js.Number(feeObj, "amountMinor");
        // amountMinor is already in minor units, so it is only rounded; absent or non-positive
        // yields 0.
        return double.IsFinite(amountMinor) && amountMinor > 0 ? Js.Round(amountMinor) : 0;
    }

    public static long BillTotalMinor(JsonObject order, string cur)
    {
        var subtotal = ItemsSubtotalMinor(order, cur);
        var discount = HasCheckDiscount(order) ? CheckDiscountMinor(Js.At(order, "checkDiscount") as JsonObject, subtotal, cur) : 0;
        var coupon = Minor(Js.Num(order, "couponDiscount"), cur);
        var waived = Js.IsTrue(Js.At(Js.At(order, "serviceFeeWaiver") as JsonObject, "active"));
        // An active waiver drops the rule, which makes the service charge 0.
        var serviceRule = waived ? null : Js.At(order, "serviceFee") as JsonObject;
        // This first pass only supplies the base and service charge for the tax estimate.
        var computed = OrderTotalMinor(cur, subtotal, discount, coupon, serviceRule);
        // Tax runs on the net amount — exact lines win over the flat-rate estimate.
        double tax = 0;
        if (Js.At(order, "tax") is JsonObject taxObj)
        {
            // Line amounts are summed in major units, and a non-positive sum yields 0.
            if (Js.At(taxObj, "lines") is JsonArray lines && lines.Count > 0)
                tax = Minor(lines.Sum(l => Js.Num(l as JsonObject, "amount")), cur);
            else if (Js.Num(taxObj, "rate") > 0 && !Js.Truthy(Js.At(taxObj, "inclusive")))
            {
                // Base 1700, service 200, rate 10 with subtotal_plus_service gives tax 190.
                var taxBase = computed.ServiceBase + (Js.RawString(Js.At(taxObj, "applyTo")) == "subtotal_plus_service" ? computed.ServiceCharge : 0);
                tax = Js.Round(taxBase * Js.Num(taxObj, "rate") / 100);
            }
        }
        // Same discount and service inputs as the first pass, so the service charge matches it.
        var fees = OrderTotalMinor(cur, subtotal, discount, coupon, serviceRule, tax, Minor(Js.Num(order, "tipAmount"), cur), DeliveryFeeMinor(order, cur), PackagingMinor(order));
        // Gift-card spend knocks the bill down.
        double giftCards = 0;
        if (Js.At(order, "giftCardRedemptions") is JsonArray redemptions) giftCards = Minor(redemptions.Sum(r => Js.Num(r as JsonObject, "amount")), cur);
        // Gift cards cannot push the bill below 0.
        return (long)Math.Max(0, fees.Total - giftCards);
    }
}
