/*
 * Builds the point-of-sale paper documents and sends them to print: open bills, day or waiter
 * reports, guest tickets, Wi-Fi slips, gift vouchers, kitchen expo and stop lists, delivery and
 * online-order forms, and hotel room-charge slips. Most documents come as a pair of methods: an
 * availability check, which tests the location's vertical and the applied document settings, and a
 * print method that gathers the data. Most print methods go through PrintAsync, which prepares the
 * applied settings and the target, builds the document from them, prints it and flashes the
 * outcome. Kitchen documents go through the session's kitchen printer instead. Order-based forms
 * first read the full order and turn it into a snapshot, falling back to an aggregate built from
 * the summary.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.KitchenPaper;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.DaySummary;
using DravaTra.Hotel;
using DravaTra.Money;
using DravaTra.Money.Paper;
using DravaTra.Paper;
using DravaTra.Print;
using Garvora.Core.Support;
using Garvora.UI.Localization;

namespace DravaTra.App.Session;

/// <summary>
/// Печатные документы кассы: сборка состава и отправка на печать.
/// </summary>
internal static class PosPaperDocs
{
    /// <summary>
    /// Document kind shared by Label, OnlineOrderOn and OnlineOrderAsync, and passed into the job
    /// key of manual online-order prints.
    /// </summary>
    public const string OnlineOrderKind = "delivery.online-order";

    /// <summary>Ключ ледгера перепечати онлайн-бланка в <c>kitchenPrints</c>.</summary>
    private const string OnlinePaperLedger = "paper.online-order";

    /// <summary>Документ доступен для вертикали локации.</summary>
    public static bool ForVertical(string kind, string? vertical)
    {
        // An unknown kind is never available. A null or empty vertical accepts any known kind.
        // Otherwise the definition must allow all verticals or list this one; for example,
        // Verticals ["cafe"] with AllVerticals false rejects "hotel".
        var def = PosPrintDocCatalog.Current.Def(kind);
        return def is not null && (string.IsNullOrEmpty(vertical) || def.AllVerticals
               || def.Verticals.Contains(vertical));
    }

    /// <summary>Метка в меню повторной печати.</summary>
    public static string Label(string kind) => kind switch
    {
        "money.open-bills" => "🖨 " + PosAppStrings.PrintDocsDocMoneyOpenBills,
        "money.day-summary" => "🖨 " + PosAppStrings.PrintDocsDocMoneyDaySummary,
        "money.waiter-report" => "🖨 " + PosAppStrings.PrintDocsDocMoneyWaiterReport,
        "delivery.slip" => "🖨 " + PosAppStrings.PrintDocsDocDeliverySlip,
        OnlineOrderKind => "🖨 " + (PosPrintDocCatalog.Current.Def(kind)?.Title.For(GarvoraLanguage.Current) ?? kind),
        "pos.order-ticket" => "🖨 " + PosAppStrings.PrintDocsDocPosOrderTicket,
        "hotel.room-charge" => "🖨 " + PosAppStrings.PrintDocsDocHotelRoomCharge,
        _ => "🖨 " + kind,
    };

    ///<summary>Часовой пояс кассы (локация) — дни и времена в печатках локальные, не UTC.</summary>
    public static string TimeZone(LocationInfo loc) =>
        loc.PointRules?.Timezone ?? PointSchedule.ScheduleTimezone(null, null, loc.Country, null);

    // ===== документы =====

    /// <summary>Открытые счета зала: строки сортируются по времени открытия.</summary>
    public static Task OpenBillsAsync(PosSession s, LocationInfo loc, IReadOnlyList<OrderSummary> bills)
    {
        // The bills' opening times below are rendered in this zone too, so the header and the rows
        // agree.
        var tz = TimeZone(loc);
        // Read once, so the header's day and time come from the same instant. OrderBy below is
        // stable, so bills that share the long.MaxValue key keep their input order.
        var now = DateTimeOffset.UtcNow;
        // Счета без даты открытия — в самом низу.
        var rows = bills.Select(o => (
                Key: Opened(o) is { } opened ? opened.ToUnixTimeMilliseconds() : long.MaxValue,
                Row: Row(o, tz)))
            .OrderBy(x => x.Key).Select(x => x.Row).ToList();
        // The builder runs only after PrintAsync has prepared the applied settings, which arrive
        // here as ap.
        return PrintAsync(s, "money.open-bills", loc.Id, ap =>
            OpenBillsPaper.ToInput(rows, ShiftPaper.Day(now, tz, GarvoraLanguage.Culture),
                    ShiftPaper.Time(now, tz), loc.Currency, s.Locale, loc.DisplayName)
                .Build(ap, nothingOpen: true, codeVars: null));
    }

    /// <summary>
    /// Label is "#42" for order number 42. With no positive number it is the first six characters
    /// of the id, or the whole id if it is shorter: "a1b2c3d4" gives "a1b2c3". Blank marker, tab
    /// and waiter strings become null.
    /// </summary>
    private static OpenBillPaperRow Row(OrderSummary o, string tz) => new(
        o.OrderNumber > 0 ? "#" + o.OrderNumber.ToString(CultureInfo.InvariantCulture)
            : o.OrderId[..Math.Min(6, o.OrderId.Length)],
        Amount: o.TotalAmount,
        HallMarker: string.IsNullOrWhiteSpace(o.QrCodeName) ? null : o.QrCodeName,
        Noted: string.IsNullOrWhiteSpace(o.TabName) ? null : o.TabName,
        WaiterName: string.IsNullOrWhiteSpace(o.WaiterName) ? null : o.WaiterName,
        OpenedText: Opened(o) is { } opened ? ShiftPaper.Time(opened, tz) : null);

    /// <summary>Дата открытия счёта: <c>CreatedAt</c>, иначе <c>SessionStart</c>.</summary>
    private static DateTimeOffset? Opened(OrderSummary o) =>
        DateTimeOffset.TryParse(o.CreatedAt ?? o.SessionStart, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var open)
            ? open : null;

    /// <summary>Дневные итоги или отчёт официанта.</summary>
    public static Task DaySummaryAsync(PosSession s, LocationInfo loc, PosDaySummaryPrintView v)
    {
        // Any scope other than All prints as a waiter report.
        var kind = v.Scope == DaySummaryScope.All
            ? "money.day-summary" : "money.waiter-report";
        var tz = TimeZone(loc);
        // Отчёт официанта подписывается именем оператора.
        string? reporter = kind == "money.waiter-report"
            ? s.Operator.Value.Operator?.Name is { Length: > 0 } n ? n : s.Me.Value?.Name : null;
        // The reporter is the operator's name when it is non-empty, otherwise the session user's
        // name. It is always null for the day summary.
        var data = new DaySummaryPaperData(kind, ShiftPaper.Day(v.At, tz, GarvoraLanguage.Culture),
            ShiftPaper.Time(v.At, tz), loc.Currency, s.Locale, loc.DisplayName, v.Stale, v.HideMoney,
            reporter, v.StaffNames);
        return PrintAsync(s, kind, loc.Id,
            ap => DaySummaryPaper.Build(v.Summary, data, ap));
    }

    /// <summary>
    /// The channel is derived from the order, so the same channel must be passed when printing (see
    /// OrderTicketAsync) for the check and the print to see the same settings.
    /// </summary>
    public static bool OrderTicketOn(PosSession s, OrderSummary o) =>
        ForVertical("pos.order-ticket", s.Location(o.LocationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "pos.order-ticket", o.LocationId,
            PosGuestPaper.Channel(o)).Enabled;

    /// <summary>Гостевой талон заказа — на основном языке локации.</summary>
    public static Task OrderTicketAsync(PosSession s, OrderSummary o)
    {
        // Location may be null. The ticket then has no name, the time goes to ShiftPaper.Time with
        // a null zone, and the language falls back to the session locale.
        var loc = s.Location(o.LocationId);
        var channel = PosGuestPaper.Channel(o);
        // Unlike the open-bills row, the fallback is the id's tail and is upper-cased, without
        // "#": "ab12cd34ef" gives "CD34EF", and number 42 gives "42".
        var data = new OrderTicketData(
            // Номер заказа, фоллбэк — хвост id.
            o.OrderNumber > 0 ? o.OrderNumber.ToString(CultureInfo.InvariantCulture)
                : o.OrderId[^Math.Min(6, o.OrderId.Length)..].ToUpperInvariant(),
            channel, ShiftPaper.Time(DateTimeOffset.UtcNow, loc is null ? null : TimeZone(loc)),
            Lang: ReceiptLang.GuestPrimary(loc) is { Length: > 0 } guest ? guest : s.Locale,
            Name: loc?.DisplayName, Qr: string.IsNullOrWhiteSpace(o.QrCodeName) ? null : o.QrCodeName);
        // The channel goes to PrintAsync so that preparation uses the same per-channel settings as
        // OrderTicketOn.
        return PrintAsync(s, "pos.order-ticket", o.LocationId,
            ap => OrderTicketPaper.Build(data, ap), channel);
    }

    /// <summary>
    /// No channel is passed here, so the Wi-Fi slip uses the location-wide settings.
    /// </summary>
    public static bool WifiOn(PosSession s, string locationId) =>
        ForVertical("pos.wifi", s.Location(locationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "pos.wifi", locationId).Enabled;

    public static async Task<bool> WifiAsync(PosSession s, string locationId, string ssid, string? password)
    {
        // Returns false without printing when the SSID and password fail validation. A true result
        // only means printing was attempted, because PrintAsync catches failures and reports them
        // as a flash.
        if (!WifiSlipPaper.Valid(ssid, password)) return false;
        var loc = s.Location(locationId);
        // The SSID is trimmed but the password is passed unchanged.
        var data = new WifiSlipData(ssid.Trim(), password,
            Lang: ReceiptLang.GuestPrimary(loc) is { Length: > 0 } guest ? guest : s.Locale,
            Name: loc?.DisplayName);
        await PrintAsync(s, "pos.wifi", locationId,
            ap => WifiSlipPaper.Build(data, ap));
        return true;
    }

    public static bool VoucherOn(PosSession s, string locationId) =>
        ForVertical("pos.voucher", s.Location(locationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "pos.voucher", locationId).Enabled;

    public static Task VoucherAsync(PosSession s, string locationId, string currency,
        IssuedGiftCardView issued, string payMethod)
    {
        var loc = s.Location(locationId);
        // Voucher words follow the guest's primary language, while the coupon code and amount
        // captions come from the app strings.
        var lang = new PosPrintDocsWords(ReceiptLang.GuestPrimary(loc) is { Length: > 0 } guest
            ? guest : s.Locale);
        var tz = loc is null ? null : TimeZone(loc);
        var coupon = new VoucherCoupon(issued.Code, lang.VoucherTitle, PosAppStrings.StoredValueGcCouponCode,
            PosAppStrings.StoredValueGcCouponAmount, issued.Amount);
        // The voucher sells one line of quantity 1 at the issued amount, and both totals equal
        // that amount. The location name becomes "" when the location is unknown.
        var data = new VoucherData(loc?.DisplayName ?? "", currency, null,
            new[] { new VoucherItem(lang.VoucherTitle, 1, issued.Amount) }, issued.Amount, issued.Amount,
            payMethod, coupon, lang.VoucherLabels())
        {
            DateText = ShiftPaper.Day(DateTimeOffset.UtcNow, tz, GarvoraLanguage.Culture)
                + " " + ShiftPaper.Time(DateTimeOffset.UtcNow, tz),
        };
        return PrintAsync(s, "pos.voucher", locationId,
            ap => VoucherPaper.Build(data, ap));
    }

    /// <summary>Экспо-бланк кухни (<c>kitchen.expo</c>).</summary>
    public static bool ExpoOn(PosSession s, OrderSummary o) =>
        s.KitchenPrint is not null
        && ForVertical("kitchen.expo", s.Location(o.LocationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "kitchen.expo", o.LocationId).Enabled;

    public static async Task ExpoAsync(PosSession s, OrderSummary o)
    {
        // Without a kitchen printer the call is a silent no-op, matching ExpoOn returning false.
        var kp = s.KitchenPrint;
        if (kp is null) return;
        try
        {
            // The touch scope lasts for the whole expo call and is released on both success and
            // failure.
            using var _ = PosPrintTouch.Begin();
            var result = await kp.ExpoAsync(s.Monitor.OrderFolder(o.LocationId), o.OrderId,
                o.LocationId, s.Life).ConfigureAwait(true);
            // A null result means the kitchen side found nothing to print, so a notice in the
            // session locale is shown instead of a status.
            if (result is { } r) KitchenNote(s, r);
            else s.ShowFlash(new PosPrintDocsWords(s.Locale).NothingToPrint);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is not caught here and propagates to the caller. Every other failure is
            // logged and flashed.
            s.Log.Warn("print-docs", "печать kitchen.expo", ex);
            s.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
    }

    /// <summary>
    /// Only "printed" and "queued" count as success. Any other status is shown as a failure with
    /// the reason mapped through ReasonCode.
    /// </summary>
    private static void KitchenNote(PosSession s, (string Status, string Reason) r) => s.ShowFlash(r.Status switch
    {
        "printed" => PosAppStrings.CashShiftPrintedOk,
        "queued" => PosAppStrings.CashShiftPrintQueued,
        _ => PosAppStrings.BillPrintFailed(PosKitchenPrint.ReasonCode(r.Reason)),
    });

    /// <summary>Стоп-лист кухни (<c>kitchen.stoplist</c>): остановленные позиции меню
    /// с их категориями.</summary>
    public static bool StopListOn(PosSession s, string locationId) =>
        s.KitchenPrint is not null
        && ForVertical("kitchen.stoplist", s.Location(locationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "kitchen.stoplist", locationId).Enabled;

    public static async Task StopListAsync(PosSession s, string locationId, IReadOnlyList<CdnCategory> menu)
    {
        var kp = s.KitchenPrint;
        if (kp is null) return;
        try
        {
            var loc = s.Location(locationId);
            // Category id to name map with ordinal keys, used to give each stopped item its
            // category. Duplicate category ids make ToDictionary throw, which ends in the catch
            // below.
            var names = menu.ToDictionary(c => c.Id, c => c.Name, StringComparer.Ordinal);
            // Only stopped rows are printed. An unknown category id or an empty category name
            // leaves the item without a parent.
            var items = PosStopList.Rows(menu).Where(r => r.Stopped)
                // Родитель = категория позиции, как в меню.
                .Select(r => new StopListItem(r.Item.Name,
                    names.TryGetValue(r.CategoryId, out var cat) && cat.Length > 0 ? cat : null))
                .ToList();
            // The timestamp is an ISO-8601 round-trip UTC string. Local rendering relies on the
            // separately supplied time zone.
            var doc = PosStopListPaper.Build(new StopListData(
                DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture), items, s.Locale)
            {
                LocationName = loc?.DisplayName, TimeZone = loc is null ? null : TimeZone(loc),
                Paper = kp.PaperOf("kitchen.stoplist", locationId),
            });
            // The returned status and reason pair is turned into a flash by KitchenNote.
            var touched = await kp.PrintKitchenDocAsync(locationId, doc, s.Life).ConfigureAwait(true);
            KitchenNote(s, touched);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            s.Log.Warn("print-docs", "печать kitchen.stoplist", ex);
            s.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
    }

    /// <summary>Слип доставки: только для заказов на доставку и самовывоз.</summary>
    public static bool DeliverySlipOn(PosSession s, OrderSummary o) =>
        (o.OrderType is "delivery" or "pickup")
        && ForVertical("delivery.slip", s.Location(o.LocationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "delivery.slip", o.LocationId,
            PosGuestPaper.Channel(o)).Enabled;

    public static async Task DeliverySlipAsync(PosSession s, OrderSummary o)
    {
        // The touch scope covers both the order read and the print.
        using var touch = PosPrintTouch.Begin();
        // A null file is allowed here. Snapshot then builds the form from the summary aggregate.
        var file = await ReadOrderAsync(s, o, "бланк доставки").ConfigureAwait(true);
        var snap = Snapshot(s, o, file);
        var loc = s.Location(o.LocationId);
        // Money is carried as minor units and is formatted through the snapshot's currency and
        // exponent.
        var money = CourierMoney(snap, loc);
        // True only for country "RU", compared case-insensitively; the flag is passed to the slip
        // builder.
        var yandex = string.Equals(loc?.Country, "RU", StringComparison.OrdinalIgnoreCase);
        var channel = PosGuestPaper.Channel(o);
        // Язык бланка — из применённых настроек документа.
        await PrintAsync(s, "delivery.slip", o.LocationId, ap =>
        {
            // Language is chosen inside the builder because it depends on the applied settings
            // that PrintAsync resolves.
            var paper = OnlinePaperTexts.For(OnlinePaperTexts.Delivery, PosGuestPaper.Langs(s, o, ap).Primary);
            return CourierSlipPaper.Build(CourierSlipPaper.FromSnapshot(snap, paper, money,
                loc?.DisplayName, yandex), ap);
        }, channel).ConfigureAwait(true);
    }

    /// <summary>Полный заказ для бланка: открытая карта или локальная копия, иначе выборка
    /// с таймаутом; при сбое — <c>null</c>, бланк печатается из агрегата.</summary>
    private static async Task<OrderFile?> ReadOrderAsync(PosSession s, OrderSummary o, string what)
    {
        // Tries three sources in order: the order open in the detail view (id matched
        // case-insensitively), then the local copy, then a network fetch.
        OrderFile? file = null;
        try
        {
            var open = s.Monitor.Detail.Order;
            file = open is not null && string.Equals(open.OrderId, o.OrderId, StringComparison.OrdinalIgnoreCase)
                ? open
                : s.Monitor.OrdersRepository.PeekOrderDetails(s.Monitor.OrderFolder(o.LocationId), o.OrderId);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A failed local read is only logged, and the code continues to the fetch.
            s.Log.Warn("print-docs", what + ": копия заказа не прочитана", ex);
        }
        if (file is not null) return file;
        try
        {
            // The fetch is bounded to 8 seconds and is also cancelled with the session. When the
            // timeout fires but the session is alive, the filter below catches it and returns
            // null. When the session itself is cancelled, the exception propagates.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(s.Life);
            cts.CancelAfter(TimeSpan.FromSeconds(8));
            return await s.Monitor.OrdersRepository.FetchOrderDetailsAsync(
                s.Monitor.OrderFolder(o.LocationId), o.OrderId, cts.Token).ConfigureAwait(true);
        }
        catch (Exception ex) when (!s.Life.IsCancellationRequested)
        {
            s.Log.Warn("print-docs", what + ": заказ не прочитан — печать по ленте", ex);
            return null; // бланк печатается из того, что есть
        }
    }

    /// <summary>Агрегат заказа из summary, когда полной копии нет.</summary>
    private static JsonObject AggregateOrder(OrderSummary o)
    {
        // Only orderId and status are always present. Every other field is added only when it is
        // positive or non-empty.
        var node = new JsonObject
        {
            ["orderId"] = o.OrderId,
            ["status"] = o.Status,
        };
        if (o.OrderNumber > 0) node["orderNumber"] = o.OrderNumber;
        if (o.OrderType is { Length: > 0 } type) node["orderType"] = type;
        if (o.Source is { Length: > 0 } src) node["source"] = src;
        if (o.PaymentMethod is { Length: > 0 } pm) node["paymentMethod"] = pm;
        if (o.PaymentStatus is { Length: > 0 } ps) node["paymentStatus"] = ps;
        if (o.CustomerName is { Length: > 0 } who) node["customerName"] = who;
        if (o.QrCode is { Length: > 0 } qr) node["qrCode"] = qr;
        // The QR comment is written under the tableName key.
        if (o.QrCodeName is { Length: > 0 } comment) node["tableName"] = comment; // у нас — комментарий QR
        if ((o.CreatedAt ?? o.SessionStart) is { Length: > 0 } created) node["createdAt"] = created;
        // A scheduled time nests under "delivery" for delivery orders and under "pickup" for any
        // other type, including non-pickup ones.
        if (o.ScheduledFor is { Length: > 0 } sched)
            node[o.OrderType == "delivery" ? "delivery" : "pickup"] = new JsonObject { ["scheduledFor"] = sched };
        // Item ids are serialized with the shared options, so their shape follows the app's own
        // JSON settings.
        node["itemIds"] = JsonSerializer.SerializeToNode(o.ItemIds, GarvoraJson.Options);
        return node;
    }

    /// <summary>Снимок заказа для печати: из полной копии, иначе из агрегата summary.</summary>
    internal static OrderPrintSnapshot Snapshot(PosSession s, OrderSummary o, OrderFile? file)
    {
        var loc = s.Location(o.LocationId);
        // A full copy is serialized and normalized. If serialization does not yield a JSON object,
        // the summary aggregate is used instead.
        var node = file is not null
            && JsonSerializer.SerializeToNode(file, GarvoraJson.Options) is JsonObject full
            ? OrderPrintSnapshots.FromTypedCopy(full) : AggregateOrder(o);
        // Ensures that a normalized copy missing orderId still carries the summary's id.
        if (file is not null && node["orderId"] is null) node["orderId"] = o.OrderId;
        // Ordinal map from item id to menu name, used by the snapshot builder.
        var names = new Dictionary<string, (string Name, string? Unit)>(StringComparer.Ordinal);
        // Ids come from the copy's items, or else from the summary. Empty and repeated ids are
        // skipped. Items without a menu name are left out of the map, and the unit is always
        // null.
        foreach (var id in (file?.Items.Select(i => i.ItemId) ?? o.ItemIds.Select(i => i.Id))
                     .Where(x => !string.IsNullOrEmpty(x)).Distinct())
        {
            if (s.Controller.MenuItem(id)?.Name is { Length: > 0 } name) names[id] = (name, null);
        }
        // Print time is UTC with milliseconds, for example 2024-01-05T10:03:07.250Z. Currency
        // comes from the copy when it is non-empty, otherwise from the location. The source tag
        // records whether a copy ("canon") or the aggregate was used.
        var context = new OrderPrintContext(DateTimeOffset.UtcNow.UtcDateTime.ToString(
                "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
            o.LocationId, loc?.DisplayName, loc is null ? null : TimeZone(loc),
            file?.Currency is { Length: > 0 } cur ? cur : loc?.Currency,
            file is null ? "aggregate" : "canon", names);
        var snap = OrderPrintSnapshots.Build(node, context);
        // Warnings do not stop printing; they are only logged.
        if (snap.Warnings.Count > 0) s.Log.Info("print-docs",
            "снимок заказа: " + OrderPrintSnapshots.LogFields(snap));
        return snap;
    }

    private static Func<long, string> CourierMoney(OrderPrintSnapshot snap, LocationInfo? loc)
    {
        // Currency falls back from the snapshot to the location and then to "". The exponent falls
        // back to the currency's minor units.
        var cur = snap.Money.Currency ?? loc?.Currency ?? "";
        var exp = snap.Money.Exponent ?? PaperMoney.MinorUnitsOf(cur);
        // Divides minor units by 10^exp: 12345 with an exponent of 2 formats as 123.45 in the
        // currency.
        return m => BillMoney.Format(m / Math.Pow(10, exp), cur);
    }

    /// <summary><c>delivery.online-order</c>: ручная печать бланка интернет-заказа.</summary>
    public static bool OnlineOrderOn(PosSession s, OrderSummary o) =>
        ForVertical(OnlineOrderKind, s.Location(o.LocationId)?.BusinessType)
        && PosGuestPaper.Applied(s, OnlineOrderKind, o.LocationId, PosGuestPaper.Channel(o)).Enabled;

    /// <summary>Бланк уже печатался: в <c>kitchenPrints</c> есть запись ледгера с <c>n</c> &gt; 0.</summary>
    private static bool OnlinePrintedBefore(OrderFile? file)
    {
        // True only when UnknownFields["kitchenPrints"][OnlinePaperLedger]["n"] is a number
        // greater than 0. A null file, a missing key or any wrong JSON kind gives false.
        return ((WireModel?)file)?.UnknownFields is { } f && f.TryGetValue("kitchenPrints", out var ld)
            && ld.ValueKind == System.Text.Json.JsonValueKind.Object
            && ld.TryGetProperty(OnlinePaperLedger, out var e)
            && e.ValueKind == System.Text.Json.JsonValueKind.Object
            && e.TryGetProperty("n", out var n) && n.ValueKind == System.Text.Json.JsonValueKind.Number
            && n.GetDouble() > 0;
    }

    public static async Task OnlineOrderAsync(PosSession s, OrderSummary o)
    {
        using var touch = PosPrintTouch.Begin();
        var file = await ReadOrderAsync(s, o, "интернет-заказ").ConfigureAwait(true);
        var snap = Snapshot(s, o, file);
        var loc = s.Location(o.LocationId);
        // The formatter uses the snapshot's currency and exponent, without CourierMoney's location
        // fallback.
        var fmt = OnlineOrderPaper.FormatMinor(snap.Money.Currency, snap.Money.Exponent);
        var yandex = string.Equals(loc?.Country, "RU", StringComparison.OrdinalIgnoreCase);
        // When the form was printed before, it is built as a copy.
        var copy = OnlinePrintedBefore(file);
        // Each manual print gets a unique suffix: current milliseconds in hex plus
        // Random.Next(0x1000, 0xFFFF) in hex, which is always four hex digits because the upper
        // bound is exclusive. Repeated presses therefore never share a key, unlike the
        // deterministic key of the automatic room-charge slip.
        var key = OnlineOrderPaper.JobKey(OnlineOrderKind, "manual", o.OrderId,
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString("x", CultureInfo.InvariantCulture)
                + Random.Shared.Next(0x1000, 0xFFFF).ToString("x", CultureInfo.InvariantCulture), "operator");
        // The print channel comes from the snapshot, while OnlineOrderOn checked the channel
        // derived from the summary.
        await PrintAsync(s, OnlineOrderKind, o.LocationId, ap => OnlineOrderPaper.Build(snap,
            PosGuestPaper.Langs(s, o, ap).Primary, fmt, ap, loc?.DisplayName, yandex, copy),
            OnlineOrderPaper.Channel(snap), opId: key).ConfigureAwait(true);
    }

    // ===== исход =====

    private static async Task PrintAsync(PosSession s, string kind, string locationId,
        Func<PrintDocApplied?, PrintDocument?> build, string? channel = null, string? opId = null)
    {
        try
        {
            // Settings may come back null. The builder must handle that, and it may return a null
            // document, which is passed on as is.
            var (applied, target) = await PosGuestPaper.PrepareAsync(s, kind, locationId, channel, ct: s.Life).ConfigureAwait(true);
            var doc = build(applied);
            // A fresh operation id is generated unless the caller supplies one.
            Note(s, await PosGuestPaper.PrintAsync(s, applied, locationId, doc, opId ?? CashSlips.NewOpId(),
                s.PrecheckText(), null, target, s.Life).ConfigureAwait(true));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates. Any other failure, including one thrown by the builder, is
            // logged with the document kind and flashed.
            s.Log.Warn("print-docs", "печать " + kind, ex);
            s.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
    }

    /// <summary>
    /// Queued and Failed are reported separately. Every other outcome, including a fiscal one, is
    /// shown as printed.
    /// </summary>
    private static void Note(PosSession s, PrecheckOutcome o) => s.ShowFlash(o switch
    {
        PrecheckOutcome.Queued => PosAppStrings.CashShiftPrintQueued,
        PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
        _ => PosAppStrings.CashShiftPrintedOk,
    });

    /// <summary>Дополняет счёт блоками заголовка и подвала, если они включены для документа.</summary>
    public static PrintDocument BillFill(PrintDocument doc, PrintDocApplied? ap,
        ReceiptBranding branding, string? channel, PrecheckText paper, ReceiptLang.Langs langs)
    {
        // Without applied settings, or when neither the title nor the footer block is on, the same
        // document instance is returned unchanged.
        if (ap is null) return doc;
        var (title, footer) = BillFillPaper.Blocks(ap);
        if (!title && !footer) return doc;
        return BillFillPaper.Apply(doc, ap, paper.PaperNotFiscal,
            BillFillPaper.FooterCount(branding, channel, ap), langs.Primary);
    }

    /// <summary>Данные бланка начисления на номер: символ валюты, язык бланка, время печати
    /// и часовой пояс локации.</summary>
    private static RoomChargeSlipData RoomChargeSlipData(PosSession s, LocationInfo loc,
        RoomChargeSlipInput input, PrintDocApplied? ap) =>
        RoomChargeSlip.DataFor(input with { Currency = string.IsNullOrEmpty(input.Currency)
                ? null : BillMoney.Symbol(input.Currency) },
            RoomChargeSlipPaper.PaperLang(ap, null, null, s.Locale),
            DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture), TimeZone(loc));

    /// <summary>Ручная печать бланка начисления на номер.</summary>
    public static bool RoomChargeSlipOn(PosSession s, string locationId) =>
        ForVertical("hotel.room-charge", s.Location(locationId)?.BusinessType)
        && PosGuestPaper.Applied(s, "hotel.room-charge", locationId).Enabled;

    /// <summary>
    /// The room-charge data swaps the currency code for its symbol (an empty code becomes null) and
    /// uses the applied paper language, the current UTC time and the location's zone.
    /// </summary>
    public static Task RoomChargeSlipAsync(PosSession s, LocationInfo loc,
            RoomChargeSlipInput input) =>
        PrintAsync(s, "hotel.room-charge", loc.Id, ap =>
            RoomChargeSlipPaper.Build(RoomChargeSlipData(s, loc, input, ap), ap));

    /// <summary>Автопечать того же бланка после оплаты; возвращает исход строкой
    /// (<c>off</c>, <c>no-data</c>, <c>queued</c>, <c>failed</c>, <c>fiscal</c>, <c>printed</c>).
    /// Ключ задания детерминированный.</summary>
    public static async Task<string> AutoRoomChargeSlipAsync(PosSession s, LocationInfo loc,
            RoomChargeSlipInput input, string orderId)
    {
        // Unlike the manual paths, this method reports its result as a string and also returns
        // "failed" on cancellation instead of propagating it.
        try
        {
            // Checked first, so a disabled auto-print never touches the input or the printer.
            if (!RoomChargeSlipPaper.AutoOn(PosGuestPaper.Applied(s, "hotel.room-charge",
                loc.Id))) return "off";
            // Нечего печатать — исход no-data, до подготовки печати.
            if (string.IsNullOrEmpty(orderId) || !(input.Amount > 0)) return "no-data";
            // Built from the kind, the "order.paid" event, the order id and the device id, so
            // repeated auto-prints for the same order on one device share a job key.
            var opId = RoomChargeSlipPaper.AutoOpId("hotel.room-charge",
                "order.paid", orderId, s.PrintDocs.DeviceId,
                "pc");
            var (applied, target) = await PosGuestPaper.PrepareAsync(s, "hotel.room-charge",
                loc.Id, ct: s.Life).ConfigureAwait(true);
            var doc = RoomChargeSlipPaper.Build(RoomChargeSlipData(s, loc, input, applied), applied);
            var outcome = await PosGuestPaper.PrintAsync(s, applied, loc.Id,
                doc, opId, s.PrecheckText(), null, target, s.Life).ConfigureAwait(true);
            // A fiscal outcome is kept distinct here, while Note would show it as printed.
            return outcome switch
            {
                PrecheckOutcome.Queued => "queued",
                PrecheckOutcome.Failed => "failed",
                PrecheckOutcome.Fiscal => "fiscal",
                _ => "printed",
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures are flashed as well as returned, so the operator sees them even though the
            // call is automatic.
            s.Log.Warn("print-docs", "автопечать hotel.room-charge", ex);
            s.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
            return "failed";
        }
        catch (OperationCanceledException) { return "failed"; }
    }
}
