using System.Globalization;
using DravaTra.Money;
using Garvora.Orders.Bill;

namespace DravaTra.Taking;

/// <summary>
/// The manual check discount as the cashier drafts it: parsing the typed value into a rule, its amount against the
/// discount base, its label and risk detail, and whether it is above the operator's limit.
/// </summary>
public static class PosCheckDiscount
{
    /// <summary>The percent presets offered as chips.</summary>
    public static IReadOnlyList<int> Presets { get; } = [5, 10, 15, 20, 25, 50];

    /// <summary>Reason text key → the code the cloud keeps, in the order the chips show.</summary>
    public static IReadOnlyDictionary<string, string> ReasonCodes { get; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["reasonComplimentary"] = "complimentary",
        ["reasonRegular"] = "regular",
        ["reasonStaff"] = "staff",
        ["reasonDamaged"] = "damaged",
        ["reasonComplaint"] = "complaint",
        ["reasonPromo"] = "promo",
    };

    /// <summary>
    /// The rule the fields describe: a percent in (0, 100] or a positive amount, with the reason (a chip's label or the
    /// typed text, null when blank). Null while the value does not read.
    /// </summary>
    public static PosCheckDiscountRule? Draft(string type, string? valueText, string? reasonText, IReadOnlyDictionary<string, string> reasonLabels)
    {
        var t = (valueText ?? "").Trim().Replace(" ", "").Replace(',', '.');
        if (!double.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) || v <= 0) return null;
        var pct = type == PosCheckDiscountRule.Percent;
        if (pct && v > 100 || !pct && v > PosMath.AmountMax) return null;
        var reason = (reasonText ?? "").Trim();
        return new PosCheckDiscountRule(pct ? PosCheckDiscountRule.Percent : PosCheckDiscountRule.Amount, Math.Round(v, 2), reason.Length == 0 ? null : reason);
    }

    /// <summary>What the rule takes off the base, rounded to the currency's minor unit.</summary>
    public static double AmountOf(PosCheckDiscountRule rule, double baseSum, string? currency) =>
        BillMoney.FromMinor(BillMoney.ToMinor(rule.AmountOf(baseSum), currency), currency);

    /// <summary>The money the discount costs (for the risk log).</summary>
    public static double Damage(PosCheckDiscountRule rule, double baseSum) => rule.AmountOf(baseSum);

    /// <summary>"10%" or "5.00 €".</summary>
    public static string ValueLabel(PosCheckDiscountRule rule, string currencySymbol) =>
        rule.Type == PosCheckDiscountRule.Percent
            ? rule.Value.ToString("0.##", CultureInfo.InvariantCulture) + "%"
            : rule.Value.ToString("0.00", CultureInfo.InvariantCulture) + " " + currencySymbol;

    /// <summary>"−10% · Regular guest" for the approval prompt and the risk log.</summary>
    public static string Detail(PosCheckDiscountRule rule, string currencySymbol) =>
        "−" + ValueLabel(rule, currencySymbol) + (rule.Reason is { Length: > 0 } r ? " · " + r : "");

    /// <summary>The rule as a share of the base is above the operator's discount limit (any rule without known permissions).</summary>
    public static bool NeedsApproval(RolePermissions? permissions, PosCheckDiscountRule rule, double baseSum)
    {
        var pct = rule.Type == PosCheckDiscountRule.Percent ? rule.Value : baseSum > 0 ? rule.AmountOf(baseSum) / baseSum * 100 : 0;
        return PosPermissions.DiscountNeedsApproval(permissions, pct);
    }
}
