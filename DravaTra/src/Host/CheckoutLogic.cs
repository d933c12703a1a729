using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;

namespace DravaTra.Host;

/// <summary>The payment sheet's rules that need no window: its figures, the shift gate, when confirm is open, the tip presets.</summary>
public static class CheckoutLogic
{
    /// <summary>The tip percentages offered as chips.</summary>
    public static IReadOnlyList<int> TipPercents { get; } = [5, 10, 15, 20];

    /// <summary>
    /// The sheet's figures for a method: the bill line, the tip (a preset percent of the bill, else the typed amount),
    /// the cash discount (cash only), and the payable — the bill less the discount, plus add-on tax and tip, less what
    /// is already paid, with the cash rounding for cash; never below zero.
    /// </summary>
    public static PaySheetFigures Figures(Func<string, double, PayQuote?> quote, double total, double cashDiscountPercent, string method,
        int? tipPercent, string? customTip)
    {
        var tip = tipPercent is { } p ? Round(total * Math.Max(0, p) / 100) : Math.Max(0, CashTender.Parse(customTip) ?? 0);
        var applied = method == "cash" && cashDiscountPercent > 0;
        var discount = CashDiscount(total, cashDiscountPercent, method);
        var q = quote(method, tip);
        var payable = total - discount + (q?.Tax ?? 0) + tip - (q?.Paid ?? 0) + (method == "cash" ? q?.CashRounding ?? 0 : 0);
        return new PaySheetFigures(total, tip, discount, applied, q, Math.Max(0, Round(payable)));
    }

    /// <summary>The cash discount on <paramref name="total"/>: its percent (at most 100) when paid in cash, else none.</summary>
    public static double CashDiscount(double total, double cashDiscountPercent, string method) =>
        method == "cash" && cashDiscountPercent > 0 ? Round(total * Math.Min(cashDiscountPercent, 100) / 100) : 0;

    private static double Round(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>" (5%)" after the cash-discount label; nothing without a percent.</summary>
    public static string PercentSuffix(double percent) =>
        percent > 0 ? " (" + percent.ToString("0.##", CultureInfo.InvariantCulture) + "%)" : "";

    /// <summary>What the shift block shows: loading, the gate or warning without an open shift, the one shift taken, or the pick among several.</summary>
    public static ShiftSectionKind ShiftSection(IReadOnlyList<CashShiftRecord>? shifts, bool requireOpenShift) => shifts switch
    {
        null => ShiftSectionKind.Loading,
        { Count: 0 } => requireOpenShift ? ShiftSectionKind.Gate : ShiftSectionKind.Warning,
        { Count: 1 } => ShiftSectionKind.AutoSelected,
        _ => ShiftSectionKind.Hidden,
    };

    /// <summary>The shift preselected: the only one, else the cashier's own, else none ("").</summary>
    public static string InitialShift(IReadOnlyList<CashShiftRecord>? shifts, string? mySub) => shifts switch
    {
        null or { Count: 0 } => "",
        { Count: 1 } => shifts[0].Id,
        _ => shifts.FirstOrDefault(s => mySub is { Length: > 0 } && s.Cashier.Sub == mySub)?.Id ?? "",
    };

    /// <summary>Payment waits while shifts load or when an open shift is required and none of those loaded is picked.</summary>
    public static bool PayBlocked(bool requireOpenShift, IReadOnlyList<CashShiftRecord>? shifts, string? shiftId) =>
        requireOpenShift && (shifts is null || !shifts.Any(s => s.Id == shiftId && s.IsOpen));

    /// <summary>Confirm is open when payment is not blocked or already sent, and cash covers the payable.</summary>
    public static bool CanConfirm(bool payBlocked, bool submitted, string method, CashTender.Result? tender) =>
        !payBlocked && !submitted && (method != "cash" || tender is { Enough: true });

    /// <summary>
    /// The guest-tab limit from a location's profile (<c>debtLimit</c> in major units, or <c>debtLimitMinor</c>), in
    /// minor units of the profile's currency; null when unset, not positive or unreadable.
    /// </summary>
    public static long? DebtLimitMinorOfProfile(string? profileJson)
    {
        if (string.IsNullOrWhiteSpace(profileJson)) return null;
        JsonObject? o;
        try { o = JsonNode.Parse(profileJson) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
        if (o is null) return null;
        static double? Num(JsonNode? n) => n is JsonValue v && v.TryGetValue<double>(out var d) ? d : null;
        if (Num(o["debtLimitMinor"]) is { } minor) return minor > 0 ? (long)minor : null;
        var major = Num(o["debtLimit"]) ?? Num(o["debt"]?["limit"]);
        var currency = o["currency"] is JsonValue c && c.TryGetValue<string>(out var s) ? s : null;
        return major is > 0 ? BillMoney.ToMinor(major.Value, currency) : null;
    }
}
