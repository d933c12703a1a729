using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>The fiscal side of an adjust in Russia: reading the register's readiness and building the correction pair.</summary>
public static class PosPaymentAdjustFiscal
{
    /// <summary>
    /// The probe from the register's status (null when it did not answer) and registration info:
    /// shift state from "shift.state"/"shiftOpen" (or <paramref name="openSession"/>), correction
    /// ability from "capabilities.correctionItems", the format from "ffdVersion" — 1.2 and later sign
    /// the payment subject; an unreadable format is noted "ffd_unknown".
    /// </summary>
    public static AdjustKktProbe KktOf(JsonNode? status, bool? openSession, JsonNode? registration)
    {
        if (status is null) return new AdjustKktProbe(new AdjustKkt(null, false, false), null, false);
        var open = status["shift"]?["state"]?.ToString() switch
        {
            "open" or "opened" => true,
            "closed" => false,
            _ => status["shiftOpen"] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : openSession,
        };
        var canCorrect = status["capabilities"]?["correctionItems"] is JsonValue c && c.TryGetValue<bool>(out var cc) && cc;
        var ffd = registration?["ffdVersion"]?.ToString();
        var known = decimal.TryParse(ffd, NumberStyles.Number, CultureInfo.InvariantCulture, out var version);
        var kkt = new AdjustKkt(open switch { true => "open", false => "closed", _ => null }, true, canCorrect);
        return new AdjustKktProbe(kkt, canCorrect && !known ? "ffd_unknown" : null, known && version >= 1.2m);
    }

    /// <summary>
    /// The correction pair for receipt <paramref name="details"/>: first the original tenders are
    /// taken back ("sell_return"), then booked again with the new ones ("sell"), each as one service
    /// line of the receipt total dated on the day paid. Refused when the receipt has no lines
    /// ("empty"), a tender is neither cash nor card ("method"), or the tenders do not add up to the
    /// receipt total ("mismatch").
    /// </summary>
    public static AdjustPair BuildPair(string opId, Receipt details, IReadOnlyList<AdjustTender> before,
        IReadOnlyList<AdjustTender> after, string paidDate, string serviceLineName, bool subjectSign)
    {
        if (details.Items.Count == 0) return AdjustPair.Failed("empty");
        if (before.Concat(after).Any(t => PosPaymentAdjust.Medium(t.Method) is not ("cash" or "card"))) return AdjustPair.Failed("method");
        var total = Math.Round(Math.Abs(details.Total), 2, MidpointRounding.AwayFromZero);
        static double Sum(IEnumerable<AdjustTender> ts) => Math.Round(ts.Sum(t => t.Amount), 2, MidpointRounding.AwayFromZero);
        if (Math.Abs(Sum(before) - total) > 0.009 || Math.Abs(Sum(after) - total) > 0.009) return AdjustPair.Failed("mismatch");
        JsonObject Doc(int n, string operation, IReadOnlyList<AdjustTender> tenders)
        {
            var item = new JsonObject { ["name"] = serviceLineName, ["price"] = total, ["quantity"] = 1 };
            if (subjectSign) item["paymentSubject"] = "service";
            return new JsonObject
            {
                ["opId"] = $"{opId}-{n}",
                ["correctionType"] = "self",
                ["operation"] = operation,
                ["baseDate"] = paidDate,
                ["baseNumber"] = details.Number.ToString(CultureInfo.InvariantCulture),
                ["items"] = new JsonArray(item),
                ["payments"] = new JsonArray([.. tenders.Select(t => (JsonNode)new JsonObject
                    { ["type"] = PosPaymentAdjust.Medium(t.Method), ["amount"] = t.Amount })]),
            };
        }
        return new AdjustPair([Doc(1, "sell_return", before), Doc(2, "sell", after)], null);
    }
}
