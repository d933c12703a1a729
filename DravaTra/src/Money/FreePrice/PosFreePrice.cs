using System.Globalization;

namespace DravaTra.Money.FreePrice;

/// <summary>
/// The free-price rules: an item sold at a typed amount and a line's price changed by hand. Each is checked
/// against the location's settings (on, largest amount, a reason when reasons are set) and the operator's
/// rights; without the right, or when the location always wants it, a manager's PIN lets it through.
/// </summary>
public static class PosFreePrice
{
    public static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>A money amount as typed (comma or point, spaces allowed); NaN when it is not a number.</summary>
    public static double ParseMoney(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        && double.IsFinite(v) ? Round2(v) : double.NaN;

    /// <summary>A quantity as typed: a whole number of 1 or more; 0 otherwise.</summary>
    public static int ParseQty(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var q) && q > 0 ? q : 0;

    /// <summary>An amount written back into a box: invariant, at most two decimals ("12.5").</summary>
    public static string InvariantAmount(double v) => Round2(v).ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>A percent as shown: one decimal at most ("12.5", "20").</summary>
    public static string PercentText(double percent) => Math.Round(percent, 1, MidpointRounding.AwayFromZero).ToString("0.#", CultureInfo.InvariantCulture);

    public static string? TaxProfileOf(PosFreePriceSettings s) => string.IsNullOrWhiteSpace(s.TaxProfile) ? null : s.TaxProfile;

    public static double BasePrice(PriceLineState line) => line.BasePrice;

    /// <summary>Why the line's price cannot change (<c>line.companion</c>, <c>line.cancelled</c>, <c>line.locked</c>); null when it can.</summary>
    public static string? LineRefusal(PriceLineState line) =>
        line.Companion ? "line.companion"
        : line.Status is "cancelled" or "rejected" ? "line.cancelled"
        : line.Locked ? "line.locked"
        : null;

    /// <summary>Checks an item sold at a typed amount.</summary>
    public static FreePriceVerdict CheckOpenAmount(OpenAmountInput input, PosFreePriceSettings s, FreePriceOperator op, string locationId)
    {
        if (!s.OpenAmount) return FreePriceVerdict.Refused("feature.off");
        if (double.IsNaN(input.Amount) || input.Amount <= 0) return FreePriceVerdict.Refused("amount.invalid");
        if (input.Qty < 1) return FreePriceVerdict.Refused("qty.invalid");
        var total = Round2(input.Amount * input.Qty);
        if (s.MaxAmount is { } max && total > max + 0.004) return FreePriceVerdict.Refused("amount.limit");
        if (s.Reasons.Count > 0 && (input.Reason is null || !s.Reasons.Contains(input.Reason))) return FreePriceVerdict.Refused("reason.required");
        var name = string.IsNullOrWhiteSpace(input.Name) ? null : input.Name.Trim();
        var verdict = new FreePriceVerdict
        {
            LineId = input.LineId, LocationId = locationId, Amount = input.Amount, Qty = input.Qty, Name = name, Reason = input.Reason,
            Comment = Blank(input.Comment), Approver = input.Approver,
            RiskEvents = [new FreePriceVerdict.Risk("open_amount", total,
                (name ?? "") + (input.Barcode is null ? "" : " · " + input.Barcode))],
        };
        return Gate(verdict, s.PinAlways || !op.CanOpenAmount);
    }

    /// <summary>Checks a new price for a line, or its reset to the base price.</summary>
    public static FreePriceVerdict CheckPriceOverride(PriceLineState line, PriceOverrideInput input, PosFreePriceSettings s, FreePriceOperator op)
    {
        if (!s.PriceOverride) return FreePriceVerdict.Refused("feature.off");
        if (LineRefusal(line) is { } refusal) return FreePriceVerdict.Refused(refusal);
        var price = input.Reset ? line.BasePrice : input.Price;
        if (double.IsNaN(price) || price < 0) return FreePriceVerdict.Refused("price.invalid");
        if (s.MaxAmount is { } max && price > max + 0.004) return FreePriceVerdict.Refused("amount.limit");
        if (Math.Abs(price - line.Price) < 0.005) return FreePriceVerdict.Refused("price.same");
        if (!input.Reset && s.Reasons.Count > 0 && (input.Reason is null || !s.Reasons.Contains(input.Reason)))
            return FreePriceVerdict.Refused("reason.required");
        var diff = price - line.BasePrice;
        var direction = Math.Abs(diff) < 0.005 ? null : diff < 0 ? "down" : "up";
        var qty = Math.Max(1, (int)Math.Ceiling(line.Quantity));
        var verdict = new FreePriceVerdict
        {
            LineId = line.LineId, Amount = Round2(price), Qty = qty, Name = line.Name, Reason = input.Reason,
            Comment = Blank(input.Comment), Reset = input.Reset, Approver = input.Approver, Direction = direction,
            Percent = line.BasePrice > 0 ? Math.Abs(diff) / line.BasePrice * 100 : 0,
            RiskEvents = [new FreePriceVerdict.Risk("price_override", Round2(Math.Abs(price - line.Price) * line.Quantity),
                line.Name + " · " + InvariantAmount(line.Price) + "→" + InvariantAmount(price))],
        };
        return Gate(verdict, s.PinAlways || !op.CanPriceOverride);
    }

    /// <summary>A check that needs a PIN passes only with an approver whose PIN was accepted.</summary>
    private static FreePriceVerdict Gate(FreePriceVerdict v, bool pin) =>
        !pin || v.Approver is { Approved: true } ? v with { Ok = true } : v with { NeedsPin = true };

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
