/*
 * Turns an order print snapshot into a `PaperInput` for the online-order receipt. `RoleView` first
 * strips fields from the kitchen copy. `ToInput` then builds four parts: a title from the internal
 * number plus a large pending or cancelled verdict, subtitle lines, item rows, and totals, with an
 * optional QR code and caption. `OnlineOrderBlocks` flags decide which sections appear, and labels
 * come from two `OnlinePaperTexts` tables, one for online texts and one for delivery texts.
 * Amounts in minor units go through a formatter the caller supplies, such as one from
 * `FormatMinor`. `Build` is the operator path: it applies the operator view and the document
 * settings, then renders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Garvora.Core.Orders;
using Garvora.Orders.Bill;
using DravaTra.Money.Paper;

namespace DravaTra.Paper;

/// <summary>
/// Бумага приёма онлайн-заказа: номер и вердикт крупно, источник, состояние,
/// времена, гость, адрес, позиции, итоги и QR отслеживания или маршрута.
/// </summary>
public static partial class OnlineOrderPaper
{
    public const string Kind = "delivery.online-order";

    // Ширина крупного заголовка в знаках.
    private const int BigCols = 16;

    // -------------------------------------------------------------- view

    /// <summary>
    /// Снимок для роли. Кухне не нужны адрес, телефон, деньги и связанные с ними
    /// предупреждения — они убираются в копии до рендерера; остальные роли видят
    /// снимок целиком.
    /// </summary>
    public static OrderPrintSnapshot RoleView(OrderPrintSnapshot s, string role)
    {
        // The comparison is exact and case-sensitive, so every other role, including null, gets
        // the same snapshot instance back unchanged.
        if (role != "kitchen") return s;
        // The `with` copy keeps every member not listed here, such as number, state, times,
        // source, location and cutlery. Warnings drop the listed codes and any code starting with
        // "payment". The guest keeps only `ContactViaPlatform`, and lines keep names and modifiers
        // but lose their totals. If the Payment block is on, `ToInput` would print a "?" total and
        // the unconfirmed-payment row for this copy.
        return s with
        {
            Warnings = s.Warnings.Where(w =>
                    w != "address-missing" && w != "phone-missing" &&
                    w != "change-from-below-due" && w != "total-unknown" &&
                    w != "currency-missing" && !w.StartsWith("payment", StringComparison.Ordinal))
                .ToList(),
            Guest = new SnapshotGuest(Name: null, Phone: null, s.Guest.ContactViaPlatform),
            Delivery = null,
            Curbside = null,
            Notes = new SnapshotNotes(s.Notes.Order, Courier: null),
            Lines = s.Lines.Select(l => l with { TotalMinor = null }).ToList(),
            CancelledLines = s.CancelledLines.Select(l => l with { TotalMinor = null }).ToList(),
            Money = new SnapshotMoney(null, null, null, null, null, null, null,
                Array.Empty<string>(), new SnapshotPayment("unknown", null, null, null, null, null, null)),
            Handoff = new SnapshotHandoff(null, null),
        };
    }

    /// <summary>
    /// Канал заказа: «aggregator» для платформ, иначе способ выдачи, если он
    /// известен.
    /// </summary>
    public static string? Channel(OrderPrintSnapshot s) =>
        OrderPrintSnapshots.Platforms.Contains(s.Source.Code) ? "aggregator"
        : s.Fulfillment is "delivery" or "pickup" or "dine-in" ? s.Fulfillment : null;

    /// <summary>
    /// Divides by 10^exponent and prints exactly that many decimals in invariant culture, then adds
    /// the currency after a space if there is one. For example, 12345 with "EUR" and a null
    /// exponent gives "123.45 EUR", and with exponent 0 gives "12345 EUR".
    /// </summary>
    public static Func<long, string> FormatMinor(string? currency, int? exponent)
    {
        // A missing exponent falls back to two decimal places.
        var e = exponent ?? 2;
        return m => (m / Math.Pow(10, e)).ToString("F" + e.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
                    + (string.IsNullOrEmpty(currency) ? "" : " " + currency);
    }

    /// <summary>
    /// Matches every character outside ASCII letters, digits, dot, underscore and hyphen.
    /// </summary>
    [GeneratedRegex(@"[^A-Za-z0-9._-]")]
    private static partial Regex IdJunk();
    /// <summary>
    /// Keeps a job-key segment to safe characters so it cannot contain the ":" separator used by
    /// `JobKey`.
    /// </summary>
    private static string CleanId(string? s)
    {
        var c = IdJunk().Replace(s ?? "", "");
        // Caps the kept text at 64 characters.
        if (c.Length > 64) c = c[..64];
        // Empty or null input becomes "x", so the order-id segment of a job key is never empty.
        // For example, "A/1 b" becomes "A1b".
        return c.Length > 0 ? c : "x";
    }
    /// <summary>Заглавные буквы; текст с грузинскими буквами остаётся как есть.</summary>
    [GeneratedRegex("[Ⴀ-ჿᲐ-Ჿⴀ-⴯]")]
    private static partial Regex Georgian();
    /// <summary>
    /// One matching character anywhere keeps the whole text as given. Otherwise it is upper-cased
    /// in invariant culture, so "pizza" becomes "PIZZA".
    /// </summary>
    public static string PaperUpper(string s) => Georgian().IsMatch(s) ? s : s.ToUpperInvariant();

    /// <summary>
    /// Joins the parts with ":" and drops empty ones. The version gets a "v" prefix only when it is
    /// non-empty. For example, ("k","new","A-1",null,"kitchen") gives "k:new:A-1:kitchen", and
    /// version "3" gives "k:new:A-1:v3:kitchen".
    /// </summary>
    public static string JobKey(string kind, string @event, string? orderId, string? version, string role)
        => string.Join(":", new[] { kind, @event, CleanId(orderId), string.IsNullOrEmpty(version) ? "" : "v" + CleanId(version), role }
            .Where(x => x.Length > 0));

    // -------------------------------------------------------------- text

    /// <summary>Та же однострочная нормализация, что у курьерского слипа.</summary>
    private static string Clean(string? s) => CourierSlipPaper.Clean(s);

    /// <summary>День момента ISO в часовом поясе точки; null, если пояс
    /// неизвестен.</summary>
    private static string? LocalDay(string iso, string? tz)
    {
        var instant = Js.ParseDate(iso);
        // An unparseable moment yields no day, so `TimeText` treats every time as being on another
        // day and prints its date.
        if (instant == null) return null;
        // A zone is used only when `Js.Zone` reports it as known. An unknown or missing zone also
        // makes dates print.
        var zone = Js.Zone(tz, out var known);
        return !known || zone == null
            ? null
            : TimeZoneInfo.ConvertTime(instant.Value, zone).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>Время из серверного «yyyy-MM-dd HH:mm» в зоне точки: только часы,
    /// если день совпадает с днём приёма, иначе ещё и дата.</summary>
    [GeneratedRegex(@"^(\d{4})-(\d{2})-(\d{2}) (\d{2}:\d{2})")]
    private static partial Regex LocalRe();
    public static string TimeText(SnapshotTime? t, OrderPrintSnapshot s)
    {
        // A missing time or one without a local string prints nothing, and the callers in
        // `ToInput` skip empty text.
        if (t == null || string.IsNullOrEmpty(t.Local)) return "";
        var m = LocalRe().Match(t.Local);
        // The pattern is anchored only at the start, so anything after "YYYY-MM-DD hh:mm" is
        // ignored. A string that does not start with that form prints nothing.
        if (!m.Success) return "";
        var day = LocalDay(s.TakenAt, s.Location.TimeZone);
        // On the same day as `TakenAt` only "hh:mm" is printed. Otherwise the result is "DD.MM
        // hh:mm", built from groups 3, 2 and 4.
        return day == $"{m.Groups[1].Value}-{m.Groups[2].Value}-{m.Groups[3].Value}"
            ? m.Groups[4].Value
            : $"{m.Groups[3].Value}.{m.Groups[2].Value} {m.Groups[4].Value}";
    }

    /// <summary>Строки модификаторов, вложенные — с отступом; количество —
    /// при qty больше 1.</summary>
    private static IEnumerable<string> ModifierRows(IEnumerable<SnapshotModifier> mods, string indent = "")
    {
        // Walks depth-first, so each modifier's children follow right after it, and every nesting
        // level adds two spaces of indent.
        foreach (var mod in mods)
        {
            // A quantity of 1 or less prints no multiplier.
            var qty = mod.Qty > 1 ? CourierSlipPaper.QtyText(mod.Qty) + "× " : "";
            // Combo parts get "▸", free-text inputs get "✎", and every other kind gets "+".
            var mark = mod.Kind switch
            {
                "combo" => "▸ ",
                "input" => "✎ ",
                _ => "+ ",
            };
            // An optional prefix is printed before the quantity.
            var pre = string.IsNullOrEmpty(mod.Prefix) ? "" : mod.Prefix + " ";
            yield return $"{indent}{mark}{pre}{qty}{Clean(mod.Name)}";
            foreach (var ch in ModifierRows(mod.Children, indent + "  "))
                yield return ch;
        }
    }

    /// <summary>Детали позиции: вариант, модификаторы, вес и комментарий.</summary>
    public static List<string> LineDetails(SnapshotLine l)
    {
        var rows = new List<string>();
        // Variant parts share a single row, joined by commas.
        if (l.Variant.Count > 0) rows.Add(string.Join(", ", l.Variant));
        rows.AddRange(ModifierRows(l.Modifiers));
        // A weight is printed only when it is present and above zero.
        if (l.WeightGrams is > 0)
            rows.Add("⚖ " + CourierSlipPaper.QtyText(l.WeightGrams!.Value) + " g");
        // The line note comes last, marked with "!".
        if (!string.IsNullOrEmpty(l.Note)) rows.Add("! " + Clean(l.Note));
        return rows;
    }

    /// <summary>
    /// NaN and infinities are not whole numbers. For example, 2.0 is whole and 0.5 is not.
    /// </summary>
    private static bool IsInt(double q) => double.IsFinite(q) && q % 1 == 0;

    /// <summary>Сколько позиция даёт в общем счёте: целое количество в штуках,
    /// иначе 1.</summary>
    private static double LineCount(SnapshotLine l)
        => l.Unit is null or "pcs" && IsInt(l.Qty) ? Math.Max(0, l.Qty) : 1;

    /// <summary>Одна строка позиции: количество, единица и название.</summary>
    public static string LineTitle(SnapshotLine l, IReadOnlyDictionary<string, string> deliveryLabels)
    {
        // A name that is empty after cleaning prints as "?".
        var name = Clean(l.Name);
        name = name.Length > 0 ? name : "?";
        // Единица печатается, кроме штук.
        var unitLabel = l.Unit is null or "pcs" ? "" :
            deliveryLabels.TryGetValue("units." + l.Unit, out var ul) ? ul : l.Unit;
        // A piece line with a whole quantity prints "3× Name", or just the name when the quantity
        // is 1 or less.
        if (unitLabel.Length == 0 && IsInt(l.Qty))
            return (l.Qty > 1 ? Js.NumString(l.Qty) + "× " : "") + name;
        // Any other line prints `QtyText` of the quantity, then the unit label, then " × " and the
        // name. The label comes from "units.<unit>" in the delivery labels, or is the raw unit
        // code if that key is missing.
        return CourierSlipPaper.QtyText(l.Qty) + (unitLabel.Length > 0 ? " " + unitLabel : "") + " × " + name;
    }

    /// <summary>Источник, внешний номер и способ выдачи в одну строку.</summary>
    public static string SourceLine(OrderPrintSnapshot s, IReadOnlyDictionary<string, string> l, IReadOnlyDictionary<string, string> d)
    {
        // An unknown source uses the localized "sourceUnknown" text. Any other source uses its
        // "sources.<code>" label, or the code itself, upper-cased.
        var head = s.Source.Code == "unknown"
            ? OnlinePaperTexts.Get(l, "sourceUnknown")
            : PaperUpper(d.TryGetValue("sources." + s.Source.Code, out var sn) ? sn : s.Source.Code);
        var num = Clean(s.Number.External);
        // Leading "#" characters are trimmed before one is added, so "#123" stays "#123" and does
        // not become "##123".
        var numText = num.Length > 0 ? "#" + num.TrimStart('#') : "";
        var first = string.Join(" ", new[] { head, numText }.Where(x => x.Length > 0));
        // Source and number go first, then the fulfillment label after " · "; empty parts are
        // dropped.
        return string.Join(" · ", new[] { first, OnlinePaperTexts.Get(l, $"fulfillment.{s.Fulfillment}") }
            .Where(x => x.Length > 0));
    }

    /// <summary>Перенос по словам на ширину крупного заголовка; слово длиннее
    /// ширины остаётся строкой целиком.</summary>
    private static string WrapBig(string text)
    {
        // Width is counted in runes, so characters outside the basic plane count once. For
        // example, "DO NOT PREPARE YET" becomes "DO NOT PREPARE", because 14+1+3 would exceed 16,
        // and "YET" moves to the next line.
        var lines = new List<string>();
        var current = "";
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (current.Length == 0) current = word;
            else if (current.EnumerateRunes().Count() + 1 + word.EnumerateRunes().Count() <= BigCols)
                current += " " + word;
            else { lines.Add(current); current = word; }
        }
        // Adds the last partly filled line. Text made only of spaces produces an empty string.
        if (current.Length > 0) lines.Add(current);
        return string.Join("\n", lines);
    }

    // -------------------------------------------------------------- render

    public static PaperInput ToInput(OrderPrintSnapshot s, string? lang, Func<long, string> formatMinor, OnlineOrderBlocks? blocksIn = null,
        string? locationName = null, bool yandexRoute = false, string? trackUrl = null, bool copy = false)
    {
        // `txt` holds the online-order labels and `d` holds the delivery labels. Each lookup below
        // names the table its key belongs to.
        var txt = OnlinePaperTexts.For(OnlinePaperTexts.Online, lang);
        var d = OnlinePaperTexts.For(OnlinePaperTexts.Delivery, lang);
        // With no block settings passed, the default set is used.
        var blocks = blocksIn ?? OnlineOrderBlocks.Defaults;

        // ---- Verdict block — top, huge, unmissable -----------------------
        var number = CourierSlipPaper.Number(s.Number.Internal);
        // The title always starts with "#" and the internal number. Pending and cancelled orders
        // add a wrapped warning line under it.
        var verdict = new List<string> { "#" + number };
        if (s.State.Code == "pending")
            verdict.Add(WrapBig(PaperUpper(OnlinePaperTexts.Get(txt, "doNotPrepare"))));
        if (s.State.Code == "cancelled")
            verdict.Add(WrapBig(OnlinePaperTexts.Get(d, "cancelled")));

        var sub = new List<string> { OnlinePaperTexts.Get(txt, "docTitle") };
        // A reprint is marked between asterisks right under the document title.
        if (copy) sub.Add("*** " + OnlinePaperTexts.Get(txt, "copy") + " ***");
        // An explicit location name takes precedence over the snapshot's own.
        sub.Add(Clean(string.IsNullOrEmpty(locationName) ? s.Location.Name : locationName));
        if (blocks.Source)
        {
            sub.Add(Clean(s.Source.Brand));
            sub.Add(SourceLine(s, txt, d));
            // Стол заказа, если он есть.
            if (!string.IsNullOrEmpty(s.TableLabel)) sub.Add(OnlinePaperTexts.Get(txt, "table") + " " + Clean(s.TableLabel));
        }

        // ---- State block -------------------------------------------------
        if (blocks.State)
        {
            // The revision, when present, replaces "{n}" in the version label and is appended to
            // the state text.
            var w = s.Revision is { } r ? " · " + OnlinePaperTexts.Get(txt, "version").Replace("{n}", r.ToString(CultureInfo.InvariantCulture)) : "";
            sub.Add(OnlinePaperTexts.Get(txt, "state." + s.State.Code) + w);
            // A delivery preorder shows the deliver-by time, falling back to ready-by when there
            // is none. Other fulfillments show ready-by.
            var ready = s.Fulfillment == "delivery" ? s.Times.DeliverBy ?? s.Times.ReadyBy : s.Times.ReadyBy;
            if (s.Times.Preorder)
            {
                var at = TimeText(ready, s);
                sub.Add(at.Length > 0 ? OnlinePaperTexts.Get(txt, "preorder") + " · " + at : OnlinePaperTexts.Get(txt, "preorder"));
            }
        }
        // The incomplete-data notice is added whatever blocks are on.
        if (!s.Complete) sub.Add(OnlinePaperTexts.Get(d, "incomplete"));

        // ---- Items -------------------------------------------------------
        var items = new List<PaperItem>();
        if (blocks.State)
        {
            void Time(string label, SnapshotTime? t)
            {
                var v = TimeText(t, s);
                if (v.Length > 0) items.Add(new PaperItem(label + ": " + v));
            }
            Time(OnlinePaperTexts.Get(txt, "received"), s.Times.Received);
            Time(OnlinePaperTexts.Get(txt, "accepted"), s.Times.Accepted);
            Time(OnlinePaperTexts.Get(txt, "prepareFrom"), s.Times.PrepareFrom);
            Time(OnlinePaperTexts.Get(txt, "readyBy"), s.Times.ReadyBy);
            if (s.Fulfillment == "delivery") Time(OnlinePaperTexts.Get(txt, "deliverBy"), s.Times.DeliverBy);
            // "As soon as possible" is printed only when neither a ready-by nor a deliver-by time
            // exists.
            if (s.Times.Asap && s.Times.ReadyBy == null && s.Times.DeliverBy == null)
                items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "asap")));
        }
        if (blocks.Guest)
        {
            void Kv(string label, string? value)
            {
                var v = Clean(value);
                if (v.Length > 0) items.Add(new PaperItem(label + ": " + v));
            }
            Kv(OnlinePaperTexts.Get(txt, "guest"), s.Guest.Name);
            Kv(OnlinePaperTexts.Get(d, "phone"), s.Guest.Phone);
            if (s.Guest.ContactViaPlatform)
                items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "viaPlatform")));
        }
        // Address rows need a delivery record. The kitchen view sets it to null, so the kitchen
        // prints none even with the Address block on.
        if (blocks.Address && s.Delivery is { } dv)
        {
            void Kv(string label, string? value)
            {
                var v = Clean(value);
                if (v.Length > 0) items.Add(new PaperItem(label + ": " + v));
            }
            Kv(OnlinePaperTexts.Get(d, "address"), dv.Address);
            var access = CourierSlipPaper.AccessLine(dv.Entrance, dv.Floor, dv.Apartment, dv.DoorCode, d);
            if (access.Length > 0) items.Add(new PaperItem(access));
            Kv(OnlinePaperTexts.Get(d, "landmark"), dv.Landmark);
        }
        // Curbside: место машины и отметка о прибытии.
        if (blocks.Address && s.Curbside is { } cb)
        {
            var summary = OrderHandoff.Summary(cb, OnlinePaperTexts.Get(txt, "spot"));
            var arrived = !string.IsNullOrEmpty(cb.ArrivedAt);
            // A curbside row is printed when there is a spot summary, an arrival mark, or both,
            // for example "curbside: summary (arrived)".
            if (summary.Length > 0 || arrived)
                items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "curbside") +
                    (summary.Length > 0 ? ": " + summary : "") +
                    (arrived ? " (" + OnlinePaperTexts.Get(txt, "arrived") + ")" : "")));
        }
        if (blocks.Notes)
        {
            void Kv(string label, string? value)
            {
                var v = Clean(value);
                if (v.Length > 0) items.Add(new PaperItem(label + ": " + v));
            }
            // Both notes are optional, and empty values after cleaning are skipped by `Kv`.
            Kv(OnlinePaperTexts.Get(d, "orderNote"), s.Notes.Order);
            Kv(OnlinePaperTexts.Get(txt, "courierNote"), s.Notes.Courier);
        }
        // Код выдачи и полка.
        if (blocks.Source)
        {
            void Kv(string label, string? value)
            {
                var v = Clean(value);
                if (v.Length > 0) items.Add(new PaperItem(label + ": " + v));
            }
            // These handoff values print only when the Source block is on.
            Kv(OnlinePaperTexts.Get(d, "pickupCode"), s.Handoff.PickupCode);
            Kv(OnlinePaperTexts.Get(txt, "shelf"), s.Handoff.Shelf);
        }
        if (blocks.Cutlery)
        {
            // A "count" status without a number, or any status not handled here, prints no cutlery
            // row.
            if (s.Cutlery.Status == "none")
                items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "noCutlery")));
            else if (s.Cutlery.Status == "count" && s.Cutlery.Count is { } cc)
                items.Add(new PaperItem($"{OnlinePaperTexts.Get(txt, "cutlery")}: {cc}"));
            else if (s.Cutlery.Status == "requested")
                items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "cutleryRequested")));
        }
        // Позиции: заголовок с общим числом, строки и их детали.
        if (blocks.Items && s.Lines.Count > 0)
        {
            // The header count sums `LineCount`. For lines of 2 pcs, 1 pcs and 0.5 kg, the count
            // is 2+1+1=4.
            items.Add(new PaperItem(OnlinePaperTexts.Get(d, "items").Replace(
                "{n}", Js.NumString(s.Lines.Sum(LineCount)), StringComparison.Ordinal)));
            foreach (var line in s.Lines)
            {
                // The amount column is filled only when the Payment block is on and the line has a
                // total. Kitchen lines have none, so the column stays blank.
                items.Add(new PaperItem(LineTitle(line, d),
                    blocks.Payment && line.TotalMinor is { } lt ? Money(lt) : ""));
                if (blocks.ItemDetails)
                    foreach (var det in LineDetails(line))
                        items.Add(new PaperItem("  " + det));
            }
        }
        // Отменённые позиции — отдельным списком.
        if (blocks.Items && s.CancelledLines.Count > 0)
        {
            // Cancelled lines are listed with a "- " mark and no amounts.
            items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "cancelledItems") + ":"));
            foreach (var line in s.CancelledLines)
                items.Add(new PaperItem("- " + LineTitle(line, d)));
        }
        // Поля для подписи при передаче курьеру.
        if (blocks.Handover)
        {
            // Blank fields are left for handwriting at courier handover.
            items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "collectedBy") + ": ________________"));
            items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "courier") + ": ________________"));
            items.Add(new PaperItem(OnlinePaperTexts.Get(txt, "handedAt") + ": ____:____"));
        }

        // ---- Totals ------------------------------------------------------
        var totals = new List<PaperTotal>();
        var money = s.Money;
        if (blocks.Payment)
        {
            // Fees of zero are left off the totals.
            if (money.DeliveryFeeMinor is { } df && df != 0)
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "deliveryFee"), Money(df)));
            if (money.PackagingFeeMinor is { } pf && pf != 0)
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(txt, "packaging"), Money(pf)));
        }
        if (blocks.Promo)
        {
            // Promo codes are cleaned and empty ones dropped, and a null list counts as empty. The
            // codes share one row with no amount.
            var codes = (money.PromoCodes ?? []).Select(Clean).Where(x => x.Length > 0).ToList();
            if (codes.Count > 0)
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(txt, "promo") + " " + string.Join(", ", codes), ""));
            if (money.DiscountMinor is { } disc && disc != 0)
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(txt, "discount"), "-" + Money(disc)));
        }
        if (blocks.Payment)
        {
            if (money.TipMinor is { } tip && tip != 0)
                totals.Add(new PaperTotal(OnlinePaperTexts.Get(txt, "tip"), Money(tip)));
            var p = money.Payment;
            // An unknown total prints "?" rather than an empty value.
            var total = Money(money.TotalMinor) is { Length: > 0 } tm ? tm : "?";
            totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "total"), total, Emph: true));
            // The payment state decides which emphasized payment row follows the total.
            switch (p.State)
            {
                case "paid":
                    totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "paid"), Money(p.PaidMinor), Emph: true, Word: true));
                    if (CourierSlipPaper.PayMethodText(p.Method, d) is { Length: > 0 } given) totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "payment"), given));
                    break;
                case "partial":
                    // For a partial payment, the paid part is shown only when it is known, and the
                    // remaining due shows "?" when it is unknown.
                    if (p.PaidMinor is not null) totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "paidPart"), Money(p.PaidMinor)));
                    totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "toPay"), Money(p.DueMinor) is { Length: > 0 } dp ? dp : "?", Emph: true, Word: true));
                    ChangeRow(p);
                    break;
                case "deferred":
                    // A deferred payment shows its method as the emphasized row, if there is a
                    // method text.
                    if (CourierSlipPaper.PayMethodText(p.Method, d) is { Length: > 0 } cm)
                        totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "payment"), cm, Emph: true));
                    break;
                case "pending":
                case "unknown":
                    // Pending and unknown payments print an unconfirmed notice with no amount.
                    totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "payUnconfirmed"), "", Emph: true, Word: true));
                    break;
                case "refunded":
                    totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "refunded"), "", Emph: true, Word: true));
                    break;
                default:
                    // Any other state shows the amount to pay, falling back to the total text when
                    // no due amount is known.
                    totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "toPay"), Money(p.DueMinor) is { Length: > 0 } dj ? dj : total, Emph: true, Word: true));
                    ChangeRow(p);
                    break;
            }
        }

        // ---- QR — ссылка отслеживания, иначе маршрут доставки ------------
        var route = blocks.Route && s.Fulfillment == "delivery" && s.Delivery is { } rt
            ? DeliverySlipPaper.RouteUrl(rt.Lat, rt.Lng, yandexRoute) : null;
        // A tracking URL, when that block is on, takes precedence over the route link. The route
        // is built only for deliveries that have a delivery record.
        var qr = blocks.TrackQr && !string.IsNullOrEmpty(trackUrl)
            ? (url: trackUrl, caption: OnlinePaperTexts.Get(txt, "trackCaption"))
            : route != null ? (url: route, caption: OnlinePaperTexts.Get(d, "routeCaption"))
            : ((string url, string caption)?)null;

        // The subtitle drops empty lines, and totals become null when no total row was added.
        return new PaperInput
        {
            Title = string.Join("\n", verdict),
            Subtitle = string.Join("\n", sub.Where(x => x.Length > 0)),
            Items = items,
            Totals = totals.Count > 0 ? totals : null,
            Qr = qr?.url,
            Footer = qr?.caption,
        };

        // A null amount formats to an empty string, which callers replace with "?" or another text
        // where needed.
        string Money(long? m) => m is { } v ? formatMinor(v) : "";

        // Adds the payment method, the note that the platform courier collects the money, and the
        // change-from and change amounts, each only when present.
        void ChangeRow(SnapshotPayment pay)
        {
            var method = CourierSlipPaper.PayMethodText(pay.Method, d);
            if (method is { Length: > 0 }) totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "payment"), method));
            if (pay.CollectedBy == "platform-courier") totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "collectPlatformCourier"), ""));
            if (pay.ChangeFromMinor is { } cf) totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "changeFrom"), Money(cf)));
            if (pay.ChangeMinor is { } cg) totals.Add(new PaperTotal(OnlinePaperTexts.Get(d, "change"), Money(cg)));
        }
    }

    /// <summary>Бумага для оператора: снимок в роли operator, блоки — из
    /// настроек документа.</summary>
    public static PrintDocument Build(OrderPrintSnapshot s, string? lang, Func<long, string> formatMinor, PrintDocApplied ap, string? locationName = null, bool yandexRoute = false, bool copy = false)
        => ToInput(RoleView(s, "operator"), lang, formatMinor, OnlineOrderBlocks.Of(ap), locationName, yandexRoute, null, copy).Build(ap);
}
