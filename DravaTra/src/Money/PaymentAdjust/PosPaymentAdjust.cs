using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// Rules of changing how a paid order was paid (card ↔ cash): where it is offered, which moves are
/// possible, the verdict on a move, and the tenders it leaves. Refusals are stable codes
/// ("feature.off", "adjust.amount", ...) that <see cref="PosPaymentAdjustTexts.RefusalText"/> names.
/// </summary>
public static class PosPaymentAdjust
{
    public static IReadOnlyList<string> ReasonCodes { get; } = ["wrong_method", "guest_request", "terminal_error", "other"];

    private static readonly string[] Media = ["card", "cash"];

    /// <summary>Settings from the location's raw JSON: enabled, windowDays (0–30, default 1), pinAlways, reasons (known codes only, default all), countries.</summary>
    public static PosPaymentAdjustSettings Normalize(JsonNode? raw)
    {
        var reasons = (raw?["reasons"] as JsonArray)?.Select(n => n?.ToString()).OfType<string>()
            .Where(ReasonCodes.Contains).Distinct().ToList();
        var countries = (raw?["countries"] as JsonArray)?.Select(n => n?.ToString()?.Trim().ToUpperInvariant())
            .OfType<string>().Where(c => c.Length > 0).ToList();
        return new PosPaymentAdjustSettings(Bool(raw?["enabled"]), Math.Clamp((int)(Num(raw?["windowDays"]) ?? 1), 0, 30),
            Bool(raw?["pinAlways"]), reasons is { Count: > 0 } ? reasons : ReasonCodes)
        { Countries = countries ?? [] };
    }

    public static bool Visible(PosPaymentAdjustSettings s, string? country) =>
        s.Enabled && (s.Countries.Count == 0 || s.Countries.Contains((country ?? "").Trim().ToUpperInvariant()));

    /// <summary>The medium a method pays by: card-like methods are "card".</summary>
    public static string Medium(string method) => method switch
    {
        "card" or "terminal" or "card-on-delivery" => "card",
        _ => method,
    };

    /// <summary>The media with money to move, card first.</summary>
    public static IReadOnlyList<string> Sources(AdjustOrder order, string country) =>
        Media.Where(m => order.ByMethod(m) > 0.005).ToList();

    /// <summary>Where money from <paramref name="from"/> may go.</summary>
    public static IReadOnlyList<string> Targets(string from, string country) =>
        Media.Where(m => m != Medium(from)).ToList();

    /// <summary>The tenders after every change: each moves its amount from one medium to the other.</summary>
    public static IReadOnlyList<AdjustTender> TendersAfter(IReadOnlyList<AdjustTender> tenders, IEnumerable<AdjustRecord> adjustments)
    {
        var by = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var t in tenders) by[Medium(t.Method)] = by.GetValueOrDefault(Medium(t.Method)) + t.Amount;
        foreach (var a in adjustments.Where(a => a.Kind == "adjust"))
        {
            by[Medium(a.FromMethod)] = by.GetValueOrDefault(Medium(a.FromMethod)) - a.ToAmount;
            by[Medium(a.ToMethod)] = by.GetValueOrDefault(Medium(a.ToMethod)) + a.ToAmount;
        }
        return by.Where(kv => Math.Abs(kv.Value) > 0.004)
            .Select(kv => new AdjustTender(kv.Key, Math.Round(kv.Value, 2, MidpointRounding.AwayFromZero))).ToList();
    }

    /// <summary>What <paramref name="from"/> still holds after the changes.</summary>
    public static double Left(IReadOnlyList<AdjustTender> tenders, IEnumerable<AdjustRecord> adjustments, string from) =>
        TendersAfter(tenders, adjustments).Where(t => t.Method == Medium(from)).Sum(t => t.Amount);

    /// <summary>The receipt's tenders as they stand after its adjustments.</summary>
    public static IReadOnlyList<AdjustTender> ReceiptTendersNow(Receipt r) =>
        TendersAfter(r.Payments.Select(p => new AdjustTender(p.Method, Math.Abs(p.Amount))).ToList(), r.PaymentAdjustments);

    /// <summary>A typed amount (comma or dot) above zero; NaN otherwise.</summary>
    public static double ParseAmount(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v)
        && v > 0 && double.IsFinite(v) ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : double.NaN;

    /// <summary>The reversal an adjust booked into the sale's shift after that shift closed; null when none.</summary>
    public static double? ClosedReversalAmount(AdjustOrder order, AdjustRecord a)
    {
        if (order.ShiftOpen || a.OpId is null) return null;
        var reversal = order.Adjustments.Where(r => r.Kind == "reversal" && r.OpId == a.OpId).ToList();
        return reversal.Count == 0 ? null : reversal.Sum(r => r.ToAmount);
    }

    /// <summary>
    /// The canonical order JSON as the adjust sees it: tenders from "payments" (else the payment
    /// method and total), changes from "paymentAdjustments", the paid day by <paramref name="dayOf"/>,
    /// and whether the order's shift is <paramref name="currentShiftId"/>.
    /// </summary>
    public static AdjustOrder OrderOf(JsonObject canon, string? currentShiftId, Func<string, string> dayOf)
    {
        var total = Num(canon["totalAmount"]) ?? Num(canon["total"]) ?? 0;
        var tenders = (canon["payments"] as JsonArray)?.OfType<JsonObject>()
            .Where(p => Str(p["status"]) is null or "paid" or "captured")
            .Select(p => new AdjustTender(Str(p["method"]) ?? "other", Num(p["amount"]) ?? 0)).ToList()
            ?? (Str(canon["paymentMethod"]) is { } pm ? [new AdjustTender(pm, total)] : []);
        var adjustments = (canon["paymentAdjustments"] as JsonArray)?.OfType<JsonObject>()
            .Select(a => new AdjustRecord(Str(a["fromMethod"]) ?? "", Str(a["toMethod"]) ?? "", Num(a["amount"]) ?? 0,
                Str(a["session"]) ?? "original") { Kind = Str(a["kind"]) ?? "adjust", OpId = Str(a["opId"]), At = Str(a["at"]) })
            .ToList() ?? [];
        var shift = Str(canon["shiftId"]) ?? Str(canon["posPayment"]?["shiftId"]);
        return new AdjustOrder(Str(canon["orderId"]) ?? Str(canon["id"]) ?? "", total, tenders, adjustments,
            dayOf(Str(canon["paidAt"]) ?? Str(canon["updatedAt"]) ?? ""), currentShiftId is not null && shift == currentShiftId)
        { BackcashAvailable = Num(canon["backcashAvailable"]) ?? total };
    }

    /// <summary>The refusal before the verdict, on what the form knows: network, settings, window, move, amount, reason, register.</summary>
    public static string? Precheck(AdjustGiven g, AdjustInput i)
    {
        if (!g.Online) return "adjust.offline";
        var s = Normalize(g.Settings);
        if (g.Order is not { } order) return "adjust.load";
        return Refusal(order, s, g.Country, g.Today, i.From, i.To, i.Amount, i.ReasonCode, i.ReasonText.Trim().Length > 0,
            g.Country == "RU" ? g.Kkt : null);
    }

    /// <summary>
    /// The verdict: a refusal code, or the move with its tenders after; a PIN is needed when the
    /// operator may not adjust (or the location always asks) and no manager who may has approved.
    /// In Russia the change is made by a pair of correction documents.
    /// </summary>
    public static AdjustVerdict Evaluate(PosPaymentAdjustFacts f, PosPaymentAdjustDraft d)
    {
        var ru = f.Country == "RU";
        var refusal = Refusal(f.Order, f.Settings, f.Country, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            d.From, d.To, d.Amount, d.Code, d.HasReasonText, ru ? f.Probe?.Kkt ?? new AdjustKkt(null, false, false) : null);
        if (refusal is null && Marks(d.From, d.To) && !d.Marked) refusal = "adjust.manual_card_to_cash";
        var move = new AdjustRecord(d.From, d.To, Math.Round(d.Amount, 2, MidpointRounding.AwayFromZero));
        return new AdjustVerdict(Medium(d.From), Medium(d.To), move.ToAmount, d.Code)
        {
            Refusal = refusal,
            NeedsPin = refusal is null && (!f.Operator.CanAdjustPayment || f.Settings.PinAlways) && d.Approver is not { CanAdjustPayment: true },
            FiscalMode = ru ? "correctionPair" : "none",
            TendersAfter = TendersAfter(f.Order.Tenders, [.. f.Order.Adjustments, move]),
        };
    }

    /// <summary>The body mirrored onto the receipt registry once an adjust is done.</summary>
    public static JsonObject ReceiptMirrorBody(string locationId, string opId, string receiptId, AdjustVerdict v) => new()
    {
        ["locationId"] = locationId,
        ["receiptId"] = receiptId,
        ["opId"] = opId,
        ["adjustment"] = new JsonObject
        {
            ["fromMethod"] = v.FromMethod, ["toMethod"] = v.ToMethod, ["amount"] = v.Amount, ["reasonCode"] = v.ReasonCode,
        },
        ["tendersAfter"] = new JsonArray([.. v.TendersAfter.Select(t => (JsonNode)new JsonObject { ["method"] = t.Method, ["amount"] = t.Amount })]),
    };

    /// <summary>A move of real money between drawer and terminal needs the operator's confirmation.</summary>
    public static bool Marks(string from, string to) => (Medium(from), Medium(to)) is ("card", "cash") or ("cash", "card");

    private static string? Refusal(AdjustOrder order, PosPaymentAdjustSettings s, string country, string today,
        string from, string to, double amount, string? code, bool hasText, AdjustKkt? kkt)
    {
        if (!s.Enabled) return "feature.off";
        if (!Visible(s, country)) return "feature.country";
        if (order.Tenders.Count == 0) return "adjust.not_paid";
        if (DateOnly.TryParse(order.PaidDate, CultureInfo.InvariantCulture, out var paid)
            && DateOnly.TryParse(today, CultureInfo.InvariantCulture, out var now) && now.DayNumber - paid.DayNumber > s.WindowDays)
            return "adjust.window";
        if (to.Length == 0 || Medium(from) == Medium(to)) return "adjust.same_method";
        if (double.IsNaN(amount) || amount <= 0 || amount > Left(order.Tenders, order.Adjustments, from) + 0.004) return "adjust.amount";
        if (Medium(from) == "card" && Medium(to) == "cash" && amount > order.BackcashAvailable + 0.004) return "adjust.backcash";
        if (code is null) return "adjust.reason";
        if (code == "other" && !hasText) return "adjust.reason_text";
        if (kkt is not null)
        {
            if (!kkt.Reachable || kkt.ShiftState == "closed") return "adjust.kkt_shift_closed";
            if (!kkt.CanCorrect) return "adjust.no_correction";
        }
        return null;
    }

    private static double? Num(JsonNode? n) => n is JsonValue v
        ? v.TryGetValue<double>(out var d) ? d
        : v.TryGetValue<string>(out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : null
        : null;

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    private static bool Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) && b;
}
