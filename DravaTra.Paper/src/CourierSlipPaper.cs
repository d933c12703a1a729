/*
 * Builds the printable courier or pickup slip for an order. FromSnapshot maps an
 * OrderPrintSnapshot into CourierSlipData: it formats money through the caller's formatMinor,
 * resolves unit and source labels, and derives a route URL for deliveries. ToInput lays that data
 * out top to bottom as a PaperInput, with a title, subtitle lines, contact and line-item rows,
 * payment totals chosen by payment state, and a QR with caption only for delivery routes. Build
 * reads the enabled blocks from the applied layout with Blocks and then renders through ToInput.
 * Clean and NotEmpty normalize strings so that empty values drop out instead of printing blank
 * rows.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Garvora.Orders.Bill;
using DravaTra.Money.Paper;

namespace DravaTra.Paper;

/// <summary>
/// Печатный «слип курьера / выдачи» как PaperInput (F-145d) — бумажный пара DeliverySlip.tsx.
/// Преобразование как ZReportPaper/SupplyPaper: вход тот же CourierSlipData, что в TS (FromSnapshot — мапа OrderPrintSnapshot). Подвал — текст как в скобках TS, QR — только здесь.
/// </summary>
public static partial class CourierSlipPaper
{
    public const string Kind = "delivery.slip";

    /// <summary>
    /// Matches any run of whitespace, including newlines and tabs. Clean turns each run into one
    /// space and then trims, and null becomes "", so "  a\n\tb " gives "a b".
    /// </summary>
    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
    /// <summary>Noisy → " " + Trim (как String.Trim() в TS).</summary>
    internal static string Clean(string? s) => Spaces().Replace(s ?? "", " ").Trim();

    /// <summary>#12345 → 12345.</summary>
    public static string Number(string n) => (n ?? "").Trim().TrimStart('#');

    /// <summary>
    /// Returns the day as dd.MM and the time as HH:mm in the point's zone, or null when the date
    /// does not parse or the zone is not resolved.
    /// </summary>
    private static (string Day, string Time)? Parts(string? iso, string tz)
    {
        if (Js.ParseDate(iso) is not { } dt) return null;
        var zone = Js.Zone(tz, out var ok);
        if (!ok || zone is null) return null;
        var z = TimeZoneInfo.ConvertTime(dt, zone);
        return (z.ToString("dd.MM", CultureInfo.InvariantCulture), z.ToString("HH:mm", CultureInfo.InvariantCulture));
    }

    /// <summary>Custom.ReadyByText: ISO в зоне точки. Сегодня → HH:mm, иначе dd.MM HH:mm.</summary>
    public static string ReadyByText(string readyBy, string? at, string tz)
    {
        // An empty readyBy returns before any parsing, so no "ready by" line is printed.
        if (string.IsNullOrEmpty(readyBy)) return "";
        if (Parts(readyBy, tz) is not { } r) return "";
        // Only dd.MM is compared, so the same day and month in another year still counts as today.
        // With at and readyBy on 15.03 and readyBy at 14:30, the result is "14:30". If the days
        // differ, or at is missing or unparseable, the result is "15.03 14:30".
        if (Parts(at, tz) is { } a && a.Day == r.Day) return r.Time;
        return $"{r.Day} {r.Time}";
    }

    /// <summary>AccessLine (доставка): вход, этаж, квартира, код домофона. Labels с разделителем " · " (Prepared.AccessLine).</summary>
    public static string AccessLine(string? entrance, string? floor, string? apartment, string? doorCode, IReadOnlyDictionary<string, string> l) =>
        string.Join(" · ", new[]
        {
            Clean(entrance) is { Length: > 0 } e ? $"{OnlinePaperTexts.Get(l, "entrance")} {e}" : "",
            Clean(floor) is { Length: > 0 } fl ? $"{OnlinePaperTexts.Get(l, "floor")} {fl}" : "",
            Clean(apartment) is { Length: > 0 } ap ? $"{OnlinePaperTexts.Get(l, "apartment")} {ap}" : "",
            Clean(doorCode) is { Length: > 0 } c ? $"{OnlinePaperTexts.Get(l, "doorCode")} {c}" : "",
        }.Where(x => x.Length > 0));

    /// <summary>Totals-строка «Оплата: …» — только если способ задан и известен (TS: if (payMethodText)).</summary>
    public static string PayMethodText(string? m, IReadOnlyDictionary<string, string> l) => m switch
    {
        "cash" => OnlinePaperTexts.Get(l, "payCash"),
        "card-on-delivery" => OnlinePaperTexts.Get(l, "payCard"),
        "online" => OnlinePaperTexts.Get(l, "payOnline"),
        "platform" => OnlinePaperTexts.Get(l, "payPlatform"),
        "charge-to-room" => OnlinePaperTexts.Get(l, "payRoom"),
        "corporate" => OnlinePaperTexts.Get(l, "payCorporate"),
        "giftcard" => OnlinePaperTexts.Get(l, "payGiftcard"),
        "debt" => OnlinePaperTexts.Get(l, "payDebt"),
        _ => "",
    };

    /// <summary>n(qty) из Js.ts: округление до 3 знаков и строка в неизменяемом формате (OfferPaper.MoneyNum).</summary>
    public static string QtyText(double qty) =>
        double.IsFinite(qty) ? Js.NumString(Math.Round(qty, 3, MidpointRounding.AwayFromZero)) : "1";

    /// <summary>
    /// NaN and infinities count as non-integers, so such quantities are never treated as a plain
    /// count.
    /// </summary>
    private static bool IsInt(double q) => double.IsFinite(q) && q % 1 == 0;

    /// <summary>items`${n(q)} ${u}`; без единицы и целый — кол-вом в qty-колонку.</summary>
    private static PaperItem LineRow(CourierSlipLine l)
    {
        // A line with no unit and a whole quantity goes into the qty column, clamped to at least
        // 1, so 0 or negative prints 1. Any other line becomes a single text cell. For example,
        // qty 0.5 with unit "kg" and name "Cheese" prints "0.5 kg × Cheese".
        var nm = Clean(l.Name);
        var u = Clean(l.Unit);
        return u.Length == 0 && IsInt(l.Qty)
            ? new PaperItem(nm, "", Math.Max(1, l.Qty))
            : new PaperItem(QtyText(l.Qty) + (u.Length > 0 ? $" {u}" : "") + $" × {nm}");
    }

    /// <summary>"· n N" (TS: lines.reduce((s,l)=>s+(l.unit||!Number.isInteger(l.qty)?1:Math.max(0,l.qty)),0)).</summary>
    private static double LineCount(CourierSlipLine l) =>
        Clean(l.Unit).Length != 0 || !IsInt(l.Qty) ? 1 : Math.Max(0, l.Qty);

    /// <summary>
    /// Блоки из applied-снимка фирменного макета (Receipt.PrintDocApplied, v1.8.a). Defaults поведения без Receipt: items — да, route — да (только при непустом RouteUrl — страхуется в ToInput), itemDetails — да (LineDetails уже отдаёт только фактические — Block не с ней, как TS).
    /// </summary>
    public static (bool Items, bool Route, bool ItemDetails) Blocks(PrintDocApplied? ap) =>
        (ap?.Block("items", true) ?? true, ap?.Block("route", true) ?? true, ap?.Block("itemDetails", true) ?? true);

    /// <summary>Data → PaperInput (top-to-bottom как в DeliverySlip.tsx). blocksIn — фирменный состав (Blocks); null (тестам) — всё как раньше.</summary>
    public static PaperInput ToInput(CourierSlipData d, (bool Items, bool Route, bool ItemDetails)? blocksIn = null)
    {
        // A null blocksIn shows all three blocks.
        var (bItems, bRoute, bDet) = blocksIn ?? (true, true, true);
        var l = d.Labels;
        var num = Number(d.OrderNumber);
        var ready = ReadyByText(d.ReadyBy, d.At, d.TimeZone);
        var ext = Clean(d.ExternalNumber);
        // The external number is normalized to exactly one leading '#', so "##77" prints as "#77".
        // Empty source or number parts are dropped before they are joined with a space.
        var subParts = new[]
        {
            Clean(d.Source), ext.Length > 0 ? $"#{ext.TrimStart('#')}" : "",
        }.Where(x => x.Length > 0);
        var sub = string.Join(" ", subParts);
        // The subtitle lines are joined with newlines, and empty ones are skipped. The channel
        // line is always present: any channel other than "pickup" gets the delivery label.
        var subtitle = string.Join("\n", new[]
        {
            Clean(d.LocationName), Clean(d.Brand),
            d.Channel == "pickup" ? OnlinePaperTexts.Get(l, "slipPickup") : OnlinePaperTexts.Get(l, "slipDelivery"),
            sub,
            ready.Length > 0 ? OnlinePaperTexts.Get(l, "readyBy") + " " + ready : "",
            d.Cancelled ? OnlinePaperTexts.Get(l, "cancelled") : "",
            d.Incomplete ? OnlinePaperTexts.Get(l, "incomplete") : "",
        }.Where(x => x.Length > 0));

        var items = new List<PaperItem>();
        // Adds "label: value" only when the cleaned value is non-empty.
        void AddKV(string label, string? value)
        {
            if (Clean(value) is { Length: > 0 } v) items.Add(new PaperItem($"{label}: {v}"));
        }
        // Address, access line and landmark appear only for the "delivery" channel. The contact
        // and note rows below appear for every channel. Rows print in the order they are added.
        if (d.Channel == "delivery") AddKV(OnlinePaperTexts.Get(l, "address"), d.Address);
        if (d.Channel == "delivery")
        {
            var access = AccessLine(d.Entrance, d.Floor, d.Apartment, d.DoorCode, l);
            if (access.Length > 0) items.Add(new PaperItem(access));
        }
        if (d.Channel == "delivery") AddKV(OnlinePaperTexts.Get(l, "landmark"), d.Landmark);
        AddKV(OnlinePaperTexts.Get(l, "phone"), d.Phone);
        AddKV(OnlinePaperTexts.Get(l, "customer"), d.CustomerName);
        AddKV(OnlinePaperTexts.Get(l, "comment"), d.Comment);
        AddKV(OnlinePaperTexts.Get(l, "orderNote"), d.OrderNote);
        AddKV(OnlinePaperTexts.Get(l, "pickupCode"), d.PickupCode);

        // Lines with blank names are removed before counting, so they add neither rows nor
        // quantity to the header count.
        var lines = d.Lines.Where(x => Clean(x.Name).Length > 0).ToList();
        if (bItems && lines.Count > 0)
        {
            // The {n} placeholder gets the LineCount sum. For example, a unit-less line of 2 plus
            // a 0.5 kg line gives 3.
            items.Add(new PaperItem(OnlinePaperTexts.Get(l, "items").Replace("{n}", Js.NumString(lines.Sum(LineCount)))));
            foreach (var line in lines)
            {
                items.Add(LineRow(line));
                // Details print indented by two spaces. Blank details are skipped, and all details
                // are hidden when the itemDetails block is off.
                if (bDet) foreach (var det in line.Details ?? Array.Empty<string>())
                        if (Clean(det).Length > 0) items.Add(new PaperItem("  " + Clean(det)));
            }
        }

        var totals = new List<PaperTotal>();
        // The payment method, platform-courier, change-from and change rows. Only the partial and
        // default branches call this helper.
        void AddPay()
        {
            var pay = PayMethodText(d.PayMethod, l);
            if (pay is { Length: > 0 }) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "payment"), pay));
            if (d.PlatformCourierCollects) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "collectPlatformCourier"), ""));
            if (Clean(d.ChangeFrom) is { Length: > 0 } cf) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "changeFrom"), cf));
            if (Clean(d.Change) is { Length: > 0 } ch) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "change"), ch));
        }
        // The delivery fee row is added before any payment-state rows, so it always prints first
        // among the totals.
        if (Clean(d.DeliveryFee) is { Length: > 0 } fee)
            totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "deliveryFee"), fee));
        // An explicit PayState wins. When it is null, Paid picks "paid" or "unpaid", and "unpaid"
        // falls through to the default branch like any unrecognized state.
        var payState = d.PayState ?? (d.Paid ? "paid" : "unpaid");
        var total = Clean(d.Total);
        switch (payState)
        {
            case "paid":
                // The paid row is added even when the total is empty.
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "paid"), total, Large: true, Bold: true));
                break;
            case "partial":
                if (total.Length > 0) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "total"), total));
                if (Clean(d.PaidAmount) is { Length: > 0 } pa) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "paidPart"), pa));
                // A partial payment always shows the large to-pay row, with "?" when Due is empty.
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "toPay"), Clean(d.Due) is { Length: > 0 } du ? du : "?",
                    Large: true, Bold: true));
                AddPay();
                break;
            case "deferred":
                if (total.Length > 0) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "total"), total));
                var defPay = PayMethodText(d.PayMethod, l);
                // A deferred payment shows the method in large type but no change rows.
                if (defPay is { Length: > 0 }) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "payment"), defPay, Large: true));
                break;
            case "pending":
            case "unknown":
                if (total.Length > 0) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "total"), total));
                // Pending and unknown states print the unconfirmed label with an empty value.
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "payUnconfirmed"), "", Large: true, Bold: true));
                break;
            case "refunded":
                if (total.Length > 0) totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "total"), total));
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "refunded"), "", Large: true, Bold: true));
                break;
            default:
                // The default branch prefers Due and falls back to the total.
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(l, "toPay"),
                    Clean(d.Due) is { Length: > 0 } due ? due : total, Large: true, Bold: true));
                AddPay();
                break;
        }

        // The QR appears only when the route block is on, the channel is "delivery" and RouteUrl
        // is non-empty. Footer follows the QR, so the route caption never prints without it.
        var route = bRoute && d.Channel == "delivery" && !string.IsNullOrEmpty(d.RouteUrl)
            ? d.RouteUrl : null;
        return new PaperInput
        {
            Title = $"#{num}",
            Subtitle = subtitle,
            Items = items,
            Totals = totals,
            Qr = route,
            Footer = route == null ? null : OnlinePaperTexts.Get(l, "routeCaption"),
        };
    }

    /// <summary>Модификаторы: "▸ " — комбо, "✎ " — ввод, иначе "+ "; отступ ×2 на уровень вложенности; qty>1 → "N× " (Prepared.ModifierRows).</summary>
    private static IEnumerable<string> ModifierRows(IEnumerable<SnapshotModifier> mods, string indent = "")
    {
        // Recurses over children, adding two spaces of indent per level. For example, a combo
        // "Menu" with a child "Fries" of qty 2 gives "▸ Menu" and then "  + 2× Fries". The prefix
        // goes before the quantity, and the quantity shows only when it is above 1.
        foreach (var m in mods)
        {
            var q = m.Qty > 1 ? $"{QtyText(m.Qty)}× " : "";
            var mark = m.Kind == "combo" ? "▸ " : m.Kind == "input" ? "✎ " : "+ ";
            var pre = m.Prefix;
            var pre2 = pre is { Length: > 0 } ? pre + " " : "";
            yield return $"{indent}{mark}{pre2}{q}{m.Name}";
            foreach (var rest in ModifierRows(m.Children, indent + "  ")) yield return rest;
        }
    }

    /// <summary>
    /// Details follow a fixed order: variant values joined by ", ", then modifier rows, then
    /// weight, then the note. A line with none of these gives an empty list.
    /// </summary>
    public static List<string> LineDetails(SnapshotLine l)
    {
        var d = new List<string>();
        if (l.Variant.Count > 0) d.Add(string.Join(", ", l.Variant));
        d.AddRange(ModifierRows(l.Modifiers));
        // Weight prints only when it is positive, for example 250 gives "⚖ 250 g".
        if (l.WeightGrams is { } g && g > 0) d.Add($"⚖ {QtyText(g)} g");
        if (l.Note is { Length: > 0 } note) d.Add($"! {note}");
        return d;
    }

    /// <summary>
    /// Снимок (F-142b) → слип, зеркало payloadFromSnapshot (Custom.tsx): канал из fulfillment (всё, кроме delivery, — pickup-форма); деньги через formatMinor; точка доставки (lat/lng) → маршрут (RouteUrl).
    /// </summary>
    public static CourierSlipData? FromSnapshot(OrderPrintSnapshot s, IReadOnlyDictionary<string, string> labels,
        Func<long, string> formatMinor, string? locationName = null, bool yandexRoute = false)
    {
        // Any fulfillment other than "delivery" is laid out as pickup.
        var channel = s.Fulfillment == "delivery" ? "delivery" : "pickup";
        // A null minor amount stays null and is not formatted, so NotEmpty later drops the row.
        string? M(long? m) => m is { } mm ? formatMinor(mm) : null;
        var p = s.Money.Payment;
        // Deliveries prefer the deliver-by time and fall back to ready-by. Pickups use ready-by
        // only.
        var ready = channel == "delivery" ? s.Times.DeliverBy ?? s.Times.ReadyBy : s.Times.ReadyBy;
        var dv = s.Delivery;
        // A route is built only for delivery orders that have delivery details. The coordinates
        // and the yandexRoute flag are passed to DeliverySlipPaper.RouteUrl.
        var route = channel == "delivery" && dv != null
            ? DeliverySlipPaper.RouteUrl(dv.Lat, dv.Lng, yandexRoute) : null;
        // A null unit or "pcs" becomes a null unit, so whole-quantity lines land in the qty
        // column. Other units are looked up as "units."+code in labels and fall back to the raw
        // code. An empty details list becomes null.
        var lines = s.Lines.Select(l => new CourierSlipLine(
                l.Name, l.Qty, l.Unit is { } u && u != "pcs" ? labels.TryGetValue("units." + u, out var un) ? un : u : null,
                LineDetails(l) is { Count: > 0 } d ? d : null))
            .ToList();
        // The total falls back to "?" when TotalMinor is null. The source code "unknown", or a
        // code with no "sources." label, leaves Source null. A zero delivery fee is omitted,
        // PaidAmount is kept only for partial payments, and Due is dropped once the state is paid.
        var data = new CourierSlipData(s.Number.Internal, channel, s.TakenAt, M(s.Money.TotalMinor) ?? "?",
                lines, labels)
        {
            LocationName = NotEmpty(locationName) ?? NotEmpty(s.Location.Name),
            ReadyBy = NotEmpty(ready?.At), TimeZone = NotEmpty(s.Location.TimeZone),
            Source = s.Source.Code == "unknown" ? null
                : NotEmpty(labels.TryGetValue("sources." + s.Source.Code, out var sl) ? sl : null),
            ExternalNumber = NotEmpty(s.Number.External), Brand = NotEmpty(s.Source.Brand),
            Address = NotEmpty(dv?.Address), Entrance = NotEmpty(dv?.Entrance), Floor = NotEmpty(dv?.Floor),
            Apartment = NotEmpty(dv?.Apartment), DoorCode = NotEmpty(dv?.DoorCode), Landmark = NotEmpty(dv?.Landmark),
            Phone = NotEmpty(s.Guest.Phone), CustomerName = NotEmpty(s.Guest.Name),
            Comment = NotEmpty(s.Notes.Courier), OrderNote = NotEmpty(s.Notes.Order),
            PickupCode = NotEmpty(s.Handoff.PickupCode),
            Incomplete = !s.Complete, Cancelled = s.State.Code == "cancelled",
            DeliveryFee = s.Money.DeliveryFeeMinor is { } fee && fee != 0 ? NotEmpty(M(fee)) : null,
            Paid = p.State == "paid",
            PayState = p.State,
            // E.2k.1: суммы оплаты из гейта (разбор/не размещён — null).
            PaidAmount = p.State == "partial" ? NotEmpty(M(p.PaidMinor)) : null,
            Due = p.DueMinor != null && p.State != "paid" ? NotEmpty(M(p.DueMinor)) : null,
            PayMethod = p.Method,
            PlatformCourierCollects = p.CollectedBy == "platform-courier",
            ChangeFrom = NotEmpty(M(p.ChangeFromMinor)), Change = NotEmpty(M(p.ChangeMinor)),
            RouteUrl = route,
        };
        return data;
    }

    /// <summary>
    /// [F-145d-1d] Сборка: PaperInput с блоками из applied-снимка (Receipt.PrintDocApplied) → PrintDocument.
    /// </summary>
    public static PrintDocument Build(CourierSlipData d, PrintDocApplied ap)
    {
        // The blocks come from the applied layout and not from ToInput's defaults, so turning off
        // a block in the layout hides it on paper.
        var (items, route, det) = Blocks(ap);
        return ToInput(d, (items, route, det)).Build(ap, true, null);
    }

    /// <summary>
    /// Only null and "" become null. Whitespace-only strings pass through, unlike Clean.
    /// </summary>
    internal static string? NotEmpty(string? v) => string.IsNullOrEmpty(v) ? null : v;
}
