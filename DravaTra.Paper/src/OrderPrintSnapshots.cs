/*
 * Turns one order JSON object plus a print context into an OrderPrintSnapshot for a paper ticket,
 * covering fulfillment, source, state, times, lines and money. Build drives the flow: it settles
 * currency and time zone first, then fulfillment, then source (which needs fulfillment), then
 * lines. Whether the lines came from the full items list decides completeness, completeness gates
 * the total, and the total feeds payment. Problems never throw; each helper reports a warning code
 * through a callback into one set, and Build emits those codes in WarningOrder sequence. LogFields
 * renders a finished snapshot as one line.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Garvora.Core.Orders;

namespace DravaTra.Paper;

// Builds a printable snapshot from an already lowered order snapshot. No I/O, no PSP,
// no TimeZoneInfo.Local, no catalog lookup by name. Only what is in the input snapshot
// and the context may appear.
public static partial class OrderPrintSnapshots {
  // Warning codes in the order they are reported.
  public static readonly IReadOnlyList<string> WarningOrder = [
    "items-incomplete", "item-name-missing", "qty-missing", "internal-number-missing",
    "state-unknown", "time-zone-missing", "currency-missing", "total-unknown",
    "payment-unknown", "payment-amount-unknown", "change-from-below-due",
    "address-missing", "phone-missing"
  ];

  /// <summary>
  /// Brand codes recognized as delivery platforms. SourceOf, ExternalNumberOf and Build all test
  /// against this list, and a source found here counts as a platform order.
  /// </summary>
  public static readonly IReadOnlyList<string> Platforms = ["glovo", "wolt", "bolt", "yandexeda"];
  /// <summary>
  /// Compared with createdVia; any match marks the order as staff-created, giving ("pos", manual).
  /// </summary>
  static readonly HashSet<string> StaffCreated = new(["pos", "orders", "manual", "admin", "waiter"], StringComparer.Ordinal);
  /// <summary>
  /// Compared with channel; a match makes an order web-like for the qr and site rules in SourceOf.
  /// </summary>
  static readonly HashSet<string> WebChannels = new(["embed", "web", "pwa", "website", "online"], StringComparer.Ordinal);
  /// <summary>
  /// Values accepted from externalOrder.platform. It holds all four platforms plus hand-entered
  /// channels, so a hit always yields a manual source.
  /// </summary>
  static readonly HashSet<string> ManualPlatforms = new(["glovo", "wolt", "bolt", "yandexeda", "whatsapp", "phone", "own"], StringComparer.Ordinal);
  /// <summary>
  /// The only payment method codes that survive PayMethodOf; any other value prints no method.
  /// </summary>
  static readonly HashSet<string> PayMethods = new(["cash", "card-on-delivery", "online", "platform", "charge-to-room", "corporate", "giftcard", "debt"], StringComparer.Ordinal);

  // Wall-clock string in the IANA timezone, minute precision, no offset and no zone
  // letters. Returns null when the zone cannot be loaded: a local reading taken in the
  // server's UTC would be off by the operator's whole offset and would print.
  static string LocalOf(DateTimeOffset at, string tz) {
    // A null zone and a failure flag are both treated as "no zone", so callers get null rather
    // than a UTC reading.
    if (Js.Zone(tz, out var ok) is not { } z || !ok) return null;
    // The input's own offset is discarded by the conversion, so two offsets naming the same
    // instant print the same wall clock.
    return TimeZoneInfo.ConvertTime(at, z).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
  }

  static SnapshotTime TimeOf(JsonNode v, string tz) {
    // A missing or blank value yields null before any parse is attempted.
    var text = (Js.RawString(v) ?? "").Trim();
    if (text.Length == 0) return null;
    if (Js.ParseDate(text) is not { } d) return null;
    // The stored text is kept verbatim when it already matches the ISO pattern, else it is
    // re-rendered from the parsed instant. A zone failure drops the whole time, not only its local
    // part.
    return LocalOf(d, tz) is not { } local ? null : new SnapshotTime(
      Js.IsoRe().IsMatch(text) ? text : Js.IsoString(d), local);
  }

  // First value that yields both readings wins.
  static SnapshotTime FirstTime(string tz, params JsonNode[] vs) {
    // A value that gives no time falls through to the next one, so the argument order is the
    // priority order.
    foreach (var v in vs) if (TimeOf(v, tz) is { } t) return t;
    return null;
  }

  // Canonical unit code or null; one trailing dot is ignored. A bare weight flag is the caller's business.
  public static string NormalizeUnit(JsonNode v) {
    var unit = Js.Lower(v);
    if (unit.EndsWith('.')) unit = unit[..^1];
    // Unknown words such as "box" map to null, as does an empty value, so callers can fall back to
    // another source.
    return unit switch {
      "" => null,
      "pcs" or "pc" or "шт" or "ea" or "piece" or "pieces" or "each" => "pcs",
      "kg" or "кг" or "kilogram" => "kg",
      "gr" or "gram" or "g" or "г" => "g",
      "lt" or "litre" or "liter" or "l" or "л" => "l",
      "ml" or "мл" => "ml",
      "meter" or "metre" or "m" or "м" => "m",
      _ => null,
    };
  }

  // Named item: a string, or an object carrying at least one of name, label, title.
  static string NameOf(JsonNode v) =>
    Js.Str(v)
    ?? (v is JsonObject o ? Js.Str(Js.At(o, "name")) ?? Js.Str(Js.At(o, "label")) ?? Js.Str(Js.At(o, "title")) : null);

  // Counted modifiers: qty = occurrences, and only for identical strings; first-seen order kept.
  static List<SnapshotModifier> Counted(IEnumerable<string> names, string kind, Func<string, string> prefixOf = null) {
    // distinct keeps first-seen order. qty counts with ordinal comparison, so "Cheese" and
    // "cheese" stay separate.
    var distinct = new List<string>();
    var qty = new Dictionary<string, double>(StringComparer.Ordinal);
    foreach (var n in names) {
      if (qty.TryGetValue(n, out var q)) qty[n] = q + 1;
      else {
        qty[n] = 1;
        distinct.Add(n);
      }
    }
    // Example: ["cheese","bacon","cheese"] gives cheese qty 2 then bacon qty 1. When prefixOf is
    // given, it is asked once per distinct name.
    return distinct.Select(n => new SnapshotModifier(n, qty[n], kind, prefixOf?.Invoke(n), [])).ToList();
  }

  /// <summary>
  /// Accepts a single value or an array; entries without a name are dropped.
  /// </summary>
  static IEnumerable<string> Names(JsonNode v) =>
    (v is JsonArray a ? a.AsEnumerable() : [v]).Select(NameOf).OfType<string>();

  // Modifiers from the typed keys. One object may carry a field of several of them, so the
  // origins are deliberately not exclusive. Checkbox add-ons, kind "addon".
  static List<SnapshotModifier> LineModifiers(JsonObject it) {
    // Results are appended in a fixed order: addons, grouped modifiers, combo selections, then
    // input values.
    var res = new List<SnapshotModifier>();
    if ((Js.At(it, "addons") as JsonArray) is { } addons)
      res.AddRange(Counted(addons.Select(NameOf).OfType<string>(), "addon"));
    // Prefixes are looked up under "group:name"; for example, group "sauce" with name "garlic"
    // reads modifierPrefixes["sauce:garlic"].
    var prefixes = Js.At(it, "modifierPrefixes") as JsonObject;
    if (Js.At(it, "modifiers") is JsonObject mods)
      foreach (var (group, values) in Js.Entries(mods))
        res.AddRange(Counted(Names(values), "modifier", n => Js.Str(Js.At(prefixes, $"{group}:{n}"))));
    if ((Js.At(it, "comboSelections") as JsonArray) is { } combos)
      foreach (var c in combos) {
        // A combo entry without a readable name is skipped together with its toppings.
        if (NameOf(c) is not { } label) continue;
        // Toppings are counted like add-ons and nested under their combo, which itself always
        // carries qty 1.
        var toppings = (Js.At(c as JsonObject, "toppings") as JsonArray) is { } tp ? tp.Select(NameOf).OfType<string>() : [];
        res.Add(new SnapshotModifier(label, 1, "combo", null, Counted(toppings, "addon")));
      }
    if ((Js.At(it, "inputValues") as JsonArray) is { } inputs)
      foreach (var inp in inputs) {
        var o = inp as JsonObject;
        // Entries without a value are skipped even when they have a label.
        if (Js.Str(Js.At(o, "value")) is not { } val) continue;
        var lbl = Js.Str(Js.At(o, "label"));
        // Example: label "Engraving" with value "AB" prints "Engraving: AB"; without a label only
        // "AB" prints.
        res.Add(new SnapshotModifier(lbl is null ? val : lbl + ": " + val, 1, "input", null, []));
      }
    return res;
  }

  // Values only, map key order. Empty for every other shape.
  static List<string> LineVariant(JsonObject it) =>
    Js.At(it, "variants") is not JsonObject variants ? [] : Js.Entries(variants)
      .Select(p => NameOf(p.Value)).OfType<string>().ToList();

  /// <summary>
  /// When items is an array, only that array is used, even if it is empty. The bare itemIds list is
  /// read only otherwise, and it gives thinner rows with FromItems false.
  /// </summary>
  static LinesOut BuildLines(JsonObject order, OrderPrintContext ctx, string cur, Action<string> warn) {
    // The menu is optional; both local lookups below return null when it is null or lacks the id.
    IReadOnlyDictionary<string, (string Name, string? Unit)> menu = ctx.Menu;
    List<SnapshotLine> lines = [], cancelled = [];
    // Name by item id from the menu; null when unknown.
    string nameOf(JsonNode id) => Js.RawString(id) is not { } k || menu == null || !menu.TryGetValue(k, out var rec) ? null
      : Js.Str(rec.Name);
    // Unit by item id, normalized; null when unset or unknown.
    string unitOf(JsonNode id) => Js.RawString(id) is not { } k || menu == null || !menu.TryGetValue(k, out var rec) ? null
      : NormalizeUnit(rec.Unit is { } us ? JsonValue.Create(us) : null);

    if (Js.At(order, "items") is JsonArray all) {
      // Cancelled rows go to their own list; child rows are dropped right below.
      foreach (var raw in all) {
        if (raw is not JsonObject it) continue;
        // Rows with a parentLineId are children and never print as lines of their own.
        if (Js.Str(Js.At(it, "parentLineId")) != null) continue;
        var st = Js.Lower(Js.At(it, "workflowStatus"));
        // wasShown is true for cancelled or rejected rows, which are routed to the cancelled list
        // instead of being dropped.
        var wasShown = st is "cancelled" or "rejected";
        double qty;
        // A missing quantity gives 1 plus a qty-missing warning. A zero or negative quantity drops
        // a live row but keeps a cancelled one at 1, so quantity -2 on a rejected row prints as 1.
        if (Js.Finite(Js.At(it, "quantity")) is not { } rawQty) { qty = 1; warn("qty-missing"); }
        else if (rawQty <= 0) { if (!wasShown) continue; qty = 1; }
        else qty = rawQty;
        // The row's own itemName wins, the menu name for itemId is the fallback, and "?" prints
        // when both are absent.
        var name = Js.Str(Js.At(it, "itemName")) ?? nameOf(Js.At(it, "itemId"));
        if (name == null) { name = "?"; warn("item-name-missing"); }
        var lineTotal = Js.Finite(Js.At(it, "totalPrice"));
        var course = Js.Finite(Js.At(it, "course"));
        var weight = Js.Finite(Js.At(it, "weightGramsActual"));
        var lineId = Js.Str(Js.At(it, "lineId"));
        var lineName = name;
        var lineQty = qty;
        // Unit precedence: the row's own unit, then "kg" when soldByWeight is set, then the menu
        // unit for the item id.
        var unit = NormalizeUnit(Js.At(it, "unit"))
          ?? (Js.IsTrue(Js.At(it, "soldByWeight")) ? "kg" : null)
          ?? unitOf(Js.At(it, "itemId"));
        // Only non-negative weights are kept; a negative reading prints no grams.
        double? grams = weight is >= 0 ? weight : null;
        var attributes = LineVariant(it);
        var modifiers = LineModifiers(it);
        var notes = Js.Str(Js.At(it, "note"));
        // A course survives only as a whole number of at least 1, so 2.5 or 0 print no course.
        int? lineCourse = course is >= 1 and var c && c % 1 == 0 ? (int)c : null;
        // The line price is converted to minor units only when a currency is known; otherwise it
        // is dropped.
        long? lineTotalPrice = lineTotal is { } lt && cur != null ? PaperMoney.ToMinorUnits(lt, cur) : null;
        var row = new SnapshotLine(lineId, lineName, lineQty, unit, grams, attributes, modifiers, notes, lineCourse, lineTotalPrice);
        (wasShown ? cancelled : lines).Add(row);
      }
      // This is returned even when every row was skipped, so an empty items array still counts as
      // item-based.
      return new LinesOut(lines, cancelled, FromItems: true);
    }

    if (Js.At(order, "itemIds") is JsonArray bare)
      foreach (var raw in bare) {
        if (raw is not JsonObject bi) continue;
        // qty is preferred over quantity. Non-positive entries are skipped outright, because this
        // path has no cancelled list.
        if (Js.Finite(Js.At(bi, "qty") ?? Js.At(bi, "quantity")) is { } bq && bq <= 0) continue;
        if (Js.Finite(Js.At(bi, "qty") ?? Js.At(bi, "quantity")) is null) warn("qty-missing");
        var biName = Js.Str(Js.At(bi, "name")) ?? nameOf(Js.At(bi, "id"));
        if (biName == null) { biName = "?"; warn("item-name-missing"); }
        // Bare rows carry no line id, weight, modifiers, note, course or price, and their unit
        // comes only from the menu.
        lines.Add(new SnapshotLine(null, biName, Js.Finite(Js.At(bi, "qty") ?? Js.At(bi, "quantity")) ?? 1,
          unitOf(Js.At(bi, "id")), null, [], [], null, null, null));
      }
    return new LinesOut(lines, cancelled, FromItems: false);
  }

  /// <summary>
  /// FromItems tells Build whether the rows came from the full items list, which decides
  /// completeness.
  /// </summary>
  private sealed record LinesOut(List<SnapshotLine> Lines, List<SnapshotLine> Cancelled, bool FromItems);

  static string FulfillmentOf(JsonObject order) {
    // Underscores become hyphens, so "dine_in" and "dine-in" both match.
    var t = Js.Lower(Js.At(order, "orderType")).Replace('_', '-');
    var ship = Js.At(order, "shipping") as JsonObject;
    // A shipping block with a methodId or an adapter marks a carrier shipment; for example,
    // orderType "delivery" with shipping.methodId set yields "shipment".
    var shipped = ship is not null && (Js.Str(Js.At(ship, "methodId")) != null || Js.Str(Js.At(ship, "adapter")) != null);
    if (t == "delivery") return shipped ? "shipment" : "delivery";
    if (t is "dine-in" or "dinein") return "dine-in";
    if (t is "pickup" or "takeaway") return "pickup";
    // Without an orderType, shipping wins over table or QR hints.
    if (t.Length == 0 && shipped) return "shipment";
    if (t.Length == 0 && (Js.Str(Js.At(order, "tableId")) != null || Js.Str(Js.At(order, "qrCode")) != null)) return "dine-in";
    // Any other orderType yields "unknown", which keeps SourceOf from choosing qr or site.
    return "unknown";
  }

  /// <summary>
  /// Checks run in a fixed priority and the first match wins, so reordering them changes how mixed
  /// signals are classified. Manual says whether staff typed the order in.
  /// </summary>
  static (string Code, bool Manual) SourceOf(JsonObject order, string fulfillment) {
    var src = Js.Lower(Js.At(order, "source"));
    var chan = Js.Lower(Js.At(order, "channel"));
    var via = Js.Lower(Js.At(order, "createdVia"));
    // A platform delivery counts under its brand even when createdVia says staff.
    if (Platforms.Contains(src)) return (src, false);
    var ext = Js.Lower(Js.At(Js.At(order, "externalOrder") as JsonObject, "platform"));
    // A platform recorded on externalOrder yields a manual source, and "own" prints as "site".
    if (ManualPlatforms.Contains(ext)) return (ext == "own" ? "site" : ext, true);
    // A callId alone is enough to mark a phone order.
    if (src == "phone" || Js.Str(Js.At(order, "callId")) != null) return ("phone", true);
    if (chan == "whatsapp") return ("whatsapp", false);
    if (chan == "marketplace") return ("marketplace", false);
    if (chan == "ai-agent") return ("ai-agent", false);
    // Kiosk is a channel of its own and must not be swallowed by the website rule below.
    if (via == "kiosk") return ("kiosk", false);
    // Example: createdVia "waiter" or source "evotor" both end as ("pos", true).
    var staffCreated = StaffCreated.Contains(via)
      || src is "pos" or "evotor";
    if (staffCreated) return ("pos", true);
    // An empty createdVia counts as web-like, so an order with no creator hint can still become qr
    // or site.
    var webish = via.Length == 0 || via == "client" || WebChannels.Contains(chan);
    if (webish && fulfillment == "dine-in"
      && (Js.Str(Js.At(order, "qrCode")) != null || Js.Str(Js.At(order, "tableId")) != null))
      return ("qr", false);
    if (webish && fulfillment is "delivery" or "pickup" or "shipment") return ("site", false);
    return ("unknown", false);
  }

  /// <summary>
  /// Cancel reasons print only as lower-case slugs made of letters, digits, "_" and "-".
  /// </summary>
  [GeneratedRegex("^[a-z0-9_-]+$")] private static partial Regex ReasonRe();

  static SnapshotState StateOf(JsonObject order, long? revision, long? printed) {
    var raw = Js.RawString(Js.At(order, "status"));
    // Matching uses the trimmed, lower-cased status, while the raw string is kept in the snapshot
    // as read.
    var canon = (raw ?? "").Trim().ToLowerInvariant();
    string code;
    // Active statuses become "changed" when the order's revision is newer than the printed one.
    // Revision 5 against printed 3 gives changed, 3 against 3 gives accepted, and a missing value
    // on either side gives accepted.
    if (canon is "new" or "placed" or "pending" or "received") code = "pending";
    else if (canon is "in_progress" or "accepted" or "ready" or "delivering" or "served")
      code = printed is { } p && revision is { } rev && rev > p ? "changed" : "accepted";
    else if (canon is "completed" or "paid" or "closed" or "delivered") code = "completed";
    else if (canon is "cancelled" or "rejected" or "superseded") code = "cancelled";
    else code = "unknown";
    // The reason is kept only for the cancelled code and only when it matches ReasonRe.
    var reason = Js.RawString(Js.At(order, "cancelReason"));
    return new SnapshotState(
      code, raw, code == "cancelled" && reason is not null && ReasonRe().IsMatch(reason) ? reason : null);
  }

  // Number the platform knows the order by, with the platform that issued it. Each brand
  // reads its own block; externalOrder is the fallback, its "#" prefix stripped.
  static (string Number, string Platform) ExternalNumberOf(JsonObject order) {
    // Brand blocks are tried in this order, and within a block its keys in order; the first value
    // found wins.
    if (Js.At(order, "glovo") is JsonObject g
      && (Js.Str(Js.At(g, "shortCode")) ?? Js.Str(Js.At(g, "glovoOrderNumber")) ?? Js.Str(Js.At(g, "orderCode"))) is { } glovoNo)
      return (glovoNo, "glovo");
    var woltNo = Js.At(order, "wolt") is JsonObject w ? Js.Str(Js.At(w, "woltOrderNumber")) : null;
    if (woltNo is not null) return (woltNo, "wolt");
    if (Js.At(order, "bolt") is JsonObject b
      && (Js.Str(Js.At(b, "orderNumber")) ?? Js.Str(Js.At(b, "shortCode")) ?? Js.Str(Js.At(b, "orderReference"))) is { } boltNo)
      return (boltNo, "bolt");
    if (Js.At(order, "yandexeda") is JsonObject y
      && (Js.Str(Js.At(y, "orderNumber")) ?? Js.Str(Js.At(y, "eatsId"))) is { } yandexNo)
      return (yandexNo, "yandexeda");
    // The fallback needs both a number and a platform from Platforms. Number "#4821" with platform
    // "wolt" gives ("4821", "wolt"), while platform "whatsapp" gives no external number.
    var ext = Js.At(order, "externalOrder") as JsonObject;
    var extNo = Js.Str(Js.At(ext, "number"));
    var extPlatform = Js.Lower(Js.At(ext, "platform"));
    return extNo is not null && Platforms.Contains(extPlatform)
      ? (extNo.TrimStart('#'), extPlatform)
      : (null, null);
  }

  static string PayMethodOf(JsonNode v) =>
    Js.Lower(v) is { Length: > 0 } m && PayMethods.Contains(m) ? m : null;

  /// <summary>
  /// Null when the amount is not finite or the currency is unknown; otherwise converted with the
  /// currency's minor unit.
  /// </summary>
  static long? MinorOf(JsonNode major, string cur) =>
    Js.Finite(major) is not { } m || cur is null ? null : PaperMoney.ToMinorUnits(m, cur);

  // Order-wide reduction. A platform reads only its own discountTotal; otherwise
  // couponSnapshot.amountMinor is primary and couponDiscount the fallback.
  static long? DiscountOf(JsonObject order, bool platform, string cur) {
    // With no currency there are no amounts at all, so there is no discount.
    if (cur is null) return null;
    if (platform) {
      var gl = MinorOf(Js.At(Js.At(order, "glovo") as JsonObject, "discountTotal"), cur);
      // A zero or negative platform discount prints nothing.
      return gl is > 0 ? gl : null;
    }
    var snap = Js.At(order, "couponSnapshot") as JsonObject;
    // amountMinor is already in minor units, while couponDiscount is converted from major units.
    var coupon = Js.IntOrNull(Js.At(snap, "amountMinor")) ?? MinorOf(Js.At(order, "couponDiscount"), cur);
    // checkDiscount wins when the block is present; the legacy discountAmount backfills
    // only when neither a checkDiscount block nor a coupon snapshot was recorded.
    var check = Js.At(order, "checkDiscount") as JsonObject;
    var discount = check is not null ? Js.IntOrNull(Js.At(check, "amountMinor"))
      : snap is null ? MinorOf(Js.At(order, "discountAmount"), cur) : null;
    // Each part is clamped at zero before adding, so a coupon of 300 with a check discount of -50
    // gives 300. A zero sum prints nothing.
    var amount = Math.Max(0L, coupon ?? 0) + Math.Max(0L, discount ?? 0);
    return amount > 0 ? amount : null;
  }

  [GeneratedRegex("^[A-Z0-9_-]+$")] private static partial Regex PromoRe();

  // Distinct upper-case promo codes from the coupon snapshot, else from the coupons list.
  static List<string> PromoCodesOf(JsonObject order) {
    // couponSnapshot.codes wins whenever it is an array, even an empty one; only otherwise is each
    // coupon object read for its code.
    IEnumerable<JsonNode> codes = Js.At(Js.At(order, "couponSnapshot") as JsonObject, "codes") as JsonArray
      ?? (Js.At(order, "coupons") is JsonArray cs
        ? cs.Select(c => Js.At(c as JsonObject, "code")) : []);
    var res = new List<string>();
    foreach (var c in codes) {
      // Example: " save10 " becomes "SAVE10", "10% off" fails the pattern and is dropped, and a
      // repeated code is kept once.
      var code = (Js.RawString(c) ?? "").Trim().ToUpperInvariant();
      // A-Z, digits, _ and -
      if (PromoRe().IsMatch(code) && !res.Contains(code)) res.Add(code);
    }
    return res;
  }

  static long? TotalOf(JsonObject order, bool platform, bool complete, string cur) {
    // A total prints only for a complete, item-based snapshot with a currency.
    if (!complete || cur is null) return null;
    if (platform) {
      var t = MinorOf(Js.At(order, "orderTotal"), cur)
        ?? MinorOf(Js.At(Js.At(order, "glovo") as JsonObject, "estimatedTotalPrice"), cur);
      // A negative platform total is discarded.
      return t is >= 0 ? t : null;
    }
    // The work is done on a deep clone, so removing giftCardRedemptions leaves the caller's order
    // untouched; the bill total is computed without those redemptions.
    var js = (JsonObject)order.DeepClone();
    js.Remove("giftCardRedemptions");
    return OrderBillTotal.BillTotalMinor(js, cur);
  }

  /// <summary>
  /// Non-object entries are ignored, and a missing posPayment or partials gives an empty list.
  /// </summary>
  static List<JsonObject> PartialsOf(JsonObject order) =>
    Js.At(Js.At(order, "posPayment") as JsonObject, "partials") is JsonArray a
      ? a.OfType<JsonObject>().ToList() : [];

  // Who collects what is still due: the courier on delivery, the cashier at the counter.
  static string DueHolder(long? due, SnapshotPayCtx c) {
    // A due of exactly zero has no holder, but a null due still gets one from the fulfillment.
    if (due == 0) return null;
    if (c.fulfillment == "delivery") return "courier";
    // Shipments and unknown fulfillments name no holder.
    return c.fulfillment is "pickup" or "dine-in" ? "cashier" : null;
  }

  // Change is only ever shown on cash, only with a positive change-from, and never below the due.
  static SnapshotPayment WithChange(SnapshotPayment p, SnapshotPayCtx c) {
    // Non-cash payments pass through unchanged.
    if (p.Method != "cash") return p;
    var from = MinorOf(Js.At(Js.At(c.order, "delivery") as JsonObject, "changeFrom"), c.cur);
    // changeFrom must be positive in minor units; a zero, negative or missing value leaves the
    // payment as it is.
    if (from is not > 0) return p;
    if (p.DueMinor is not { } due) return p with { ChangeFromMinor = from };
    // Example: due 2500 with changeFrom 5000 gives change 2500, while changeFrom 2000 against due
    // 2500 warns and prints the change-from without a change amount.
    if (from < due) {
      c.warn("change-from-below-due");
      return p with { ChangeFromMinor = from };
    }
    return p with { ChangeFromMinor = from, ChangeMinor = from - due };
  }

  // amountDueMinor from the snapshot when it parses; otherwise total - partials, or nothing.
  static SnapshotPayment ServerAmountFallback(string m, SnapshotPayCtx c) {
    var paidNow = c.partials.Count > 0 ? c.partialsSum : 0L;
    // Example: total 4000 with partials of 1500 gives a due of 2500. amountDueMinor, when present,
    // overrides that arithmetic.
    var due = c.serverDue ?? (c.total is { } t ? Math.Max(0L, t - paidNow) : (long?)null);
    if (due is null) c.warn("payment-amount-unknown");
    return WithChange(new SnapshotPayment("unpaid", paidNow, due, m, DueHolder(due, c)), c);
  }

  /// <summary>
  /// Branches are checked in order and the first match returns. The ctx fields set just below must
  /// be filled before any branch, because the fallback and partial paths read them.
  /// </summary>
  static SnapshotPayment PaymentOf(JsonObject order, bool platform, bool manualPlatform, string fulfillment,
      string source, long? total, string cur, Action<string> warn) {
    var c = new SnapshotPayCtx(order, cur, warn, total, fulfillment);
    var ps = Js.Lower(Js.At(c.order, "paymentStatus"));
    var pm = Js.Lower(Js.At(c.order, "paymentMethod"));
    // spoken is the method printed on the sheet: always "platform" for a foreign platform, else a
    // listed paymentMethod or null.
    var spoken = platform ? "platform" : PayMethodOf(Js.At(c.order, "paymentMethod"));
    var glovo = Js.At(c.order, "glovo") as JsonObject;
    c.partials = PartialsOf(c.order);
    c.partialsSum = c.partials.Sum(p => Js.IntOrNull(Js.At(p, "amountMinor")) ?? 0);
    c.serverDue = Js.IntOrNull(Js.At(c.order, "amountDueMinor"));

    if (platform) {
      var collect = MinorOf(Js.At(glovo, "collectFromCustomer"), c.cur);
      // A positive Glovo cash collection outranks every other payment signal on foreign platform
      // orders.
      if (collect is > 0) {
        // The holder is "courier" when glovo.ownDelivery is set, "cashier" on pickup, and
        // "platform-courier" otherwise.
        var holder = Js.IsTrue(Js.At(glovo, "ownDelivery")) ? "courier"
          : c.fulfillment == "pickup" ? "cashier" : "platform-courier";
        return WithChange(new SnapshotPayment("unpaid", 0, collect, "cash", holder), c);
      }
      if (pm == "online" || Js.Lower(Js.At(glovo, "paymentStatus")) == "paid")
        return new SnapshotPayment("paid", total, 0, "platform", "platform");
    }
    // Staff-entered platform orders paid online count as paid by the platform.
    if (manualPlatform && pm == "online")
      return new SnapshotPayment("paid", total, 0, "platform", "platform");

    // An order with no paymentStatus but status "paid" is also paid. The paid amount is the
    // computed total, else paidAmountMinor.
    if (ps == "paid" || (ps.Length == 0 && Js.Lower(Js.At(c.order, "status")) == "paid"))
      return new SnapshotPayment("paid", c.total ?? Js.IntOrNull(Js.At(c.order, "paidAmountMinor")),
        0, spoken, null);
    if (ps == "partially_paid") {
      var servedTips = c.partials.Sum(p => Js.IntOrNull(Js.At(p, "tipMinor")) ?? 0);
      // Tips recorded on partials are subtracted from paidAmountMinor. Without paidAmountMinor,
      // the partials sum stands in.
      var servedTotal = Js.IntOrNull(Js.At(c.order, "paidAmountMinor")) is { } s
        ? s - servedTips : (c.partials.Count > 0 ? c.partialsSum : (long?)null);
      // Example: total 5000, paidAmountMinor 3200, partial tips of 200 and no amountDueMinor give
      // paid 3000 and owed 2000.
      var owed = c.serverDue is { } d ? d : (c.total is { } t && servedTotal is { } sp ? Math.Max(0L, t - sp) : (long?)null);
      if (servedTotal is null || owed is null) c.warn("payment-amount-unknown");
      return WithChange(new SnapshotPayment("partial", servedTotal, owed, spoken, DueHolder(owed, c)), c);
    }
    // All refund states print as refunded, with paidAmountMinor and no due.
    if (ps == "refunded" || ps == "partially_refunded" || ps == "refund_pending")
      return new SnapshotPayment("refunded", Js.IntOrNull(Js.At(c.order, "paidAmountMinor")), null, spoken, null);
    if (ps == "pending") return new SnapshotPayment("pending", 0, null, spoken, null);
    // Failed and voided charges count as unpaid.
    if (ps is "unpaid" or "failed" or "voided" || (ps.Length == 0 && pm is "cash" or "card-on-delivery"))
      return ServerAmountFallback(spoken, c);
    // These methods print as deferred with nothing due.
    if (pm is "charge-to-room" or "corporate" or "debt" or "giftcard")
      return new SnapshotPayment("deferred", null, 0, spoken, null);
    // POS and QR orders with neither a status nor a method fall back to unpaid.
    if (ps.Length == 0 && pm.Length == 0 && source is "pos" or "qr")
      return ServerAmountFallback(spoken, c);

    warn("payment-unknown");
    return new SnapshotPayment("unknown", null, null, spoken, null);
  }

  /// <summary>
  /// Holds shared state for a single PaymentOf call. The readonly fields come from the constructor,
  /// while partials, partialsSum and serverDue are set by PaymentOf right after construction.
  /// </summary>
  sealed class SnapshotPayCtx {
    public readonly JsonObject order;
    public readonly string cur;
    public readonly Action<string> warn;
    public readonly long? total;
    public readonly string fulfillment;
    public List<JsonObject> partials = [];
    public long partialsSum;
    public long? serverDue;

    public SnapshotPayCtx(JsonObject order, string cur, Action<string> warn, long? total, string fulfillment) {
      this.order = order;
      this.cur = cur;
      this.warn = warn;
      this.total = total;
      this.fulfillment = fulfillment;
    }
  }

  // Both coordinates present, finite, in range and not the 0,0 placeholder.
  static bool UsableLatLng(double? lat, double? lng) =>
    lat is { } la && lng is { } ln
    && double.IsFinite(la) && double.IsFinite(ln)
    && Math.Abs(la) <= 90 && Math.Abs(ln) <= 180
    && !(la == 0 && ln == 0);

  public static OrderPrintSnapshot Build(JsonNode orderIn, OrderPrintContext ctx) {
    // A set, so a warning raised many times is listed once.
    var warnings = new HashSet<string>(StringComparer.Ordinal);
    void lx(string w) => warnings.Add(w);
    // Non-object input is read as an empty order, so every field reads as absent and the matching
    // warnings are raised.
    var order = orderIn as JsonObject ?? new JsonObject();
    var orderId = Js.Str(Js.At(order, "orderId")) ?? "";
    // A blank zone counts as missing; the trimmed name is what LocalOf later loads.
    var tz = string.IsNullOrWhiteSpace(ctx.TimeZone) ? null : ctx.TimeZone.Trim();
    if (tz is null) lx("time-zone-missing");
    // ISO 4217 or nothing: the order's own currency wins, the context's is the fallback.
    var currency = PaperMoney.IsoCurrency(Js.At(order, "currency"))
      ?? PaperMoney.IsoCurrency(ctx.Currency is null ? null : JsonValue.Create(ctx.Currency));
    var cur = currency;
    if (cur is null) lx("currency-missing");
    var fulfillment = FulfillmentOf(order);
    var (source, manualSource) = SourceOf(order, fulfillment);
    // platform is true for any brand source. foreignPlatform is true only when the brand came from
    // the source field rather than staff entry, and it selects the platform branches for total,
    // tip, discount and payment.
    var platform = Platforms.Contains(source);
    var foreignPlatform = platform && !manualSource;
    // Only whole, non-negative revisions are kept, so 3.5 or -1 print no revision.
    var revision = Js.Finite(Js.At(order, "orderRevision")) is { } rev && rev % 1 == 0 && rev >= 0 ? (long)rev : (long?)null;

    var lr = BuildLines(order, ctx, cur, lx);
    // complete requires both a "canon" basis and the full items list, so a bare itemIds order is
    // never complete.
    var complete = ctx.BasedOn == "canon" && lr.FromItems;
    if (!complete) lx("items-incomplete");

    var orderNumber = Js.Str(Js.At(order, "orderNumber"));
    var trimmed = orderNumber == null ? "" : orderNumber.TrimStart('#').Trim();
    var (extNumber, extPlatform) = ExternalNumberOf(order);
    // Without an order number, the last six characters of orderId are used upper-cased:
    // "a1b2c3d4e5" prints "C3D4E5", a shorter id prints whole, and no id prints "?".
    var number = new SnapshotNumber(trimmed.Length > 0 ? trimmed : (orderId.Length > 0 ? orderId[^Math.Min(6, orderId.Length)..].ToUpperInvariant() : "?"), extNumber, extPlatform);
    if (trimmed.Length == 0) lx("internal-number-missing");

    var state = StateOf(order, revision, ctx.PrintedRevision);
    if (state.Code == "unknown") lx("state-unknown");

    var glovo = Js.At(order, "glovo") as JsonObject;
    var wolt = Js.At(order, "wolt") as JsonObject;
    var pickup = Js.At(order, "pickup") as JsonObject;
    var delivery = Js.At(order, "delivery") as JsonObject;
    // Any scheduled time or either platform flag sets preOrder; the snapshot also receives its
    // negation.
    bool preOrder = Js.Str(Js.At(delivery, "scheduledFor")) != null || Js.Str(Js.At(pickup, "scheduledFor")) != null
      || Js.IsTrue(Js.At(glovo, "preOrder")) || Js.IsTrue(Js.At(wolt, "preOrder"));

    // Prep start takes the first usable placed, created, accepted or prep-start time; accepted and
    // prep-start are also reported on their own below.
    var prepStart = FirstTime(tz, Js.At(order, "placedAt"), Js.At(order, "createdAt"), Js.At(order, "acceptedAt"), Js.At(order, "prepStartAt"));
    var readyTime = FirstTime(tz, Js.At(order, "promisedReadyAt"),
      fulfillment == "pickup" ? Js.At(pickup, "scheduledFor") : null,
      Js.At(glovo, "pickupEta"), Js.At(wolt, "pickupEta"));
    // A delivery time exists only for plain delivery, not for a shipment.
    var shipTime = fulfillment == "delivery"
      ? FirstTime(tz, Js.At(order, "promisedDeliveryAt"), Js.At(delivery, "scheduledFor"),
          Js.At(glovo, "expectedDeliveryTime"), Js.At(wolt, "preOrderTime"))
      : null;
    var times = new SnapshotTimes(prepStart, FirstTime(tz, Js.At(order, "acceptedAt")), FirstTime(tz, Js.At(order, "prepStartAt")), readyTime, shipTime, preOrder, !preOrder);

    var customer = Js.At(order, "customer") as JsonObject;
    // The guest name falls back to customerName, but the phone comes only from the customer block.
    var guest = new SnapshotGuest(Js.Str(Js.At(customer, "name")) ?? Js.Str(Js.At(order, "customerName")),
      Js.Str(Js.At(customer, "phone")), platform);

    SnapshotDelivery deliv = null;
    // Delivery details are filled only for "delivery"; shipments and other fulfillments get null.
    if (fulfillment == "delivery") {
      var lat = Js.Finite(Js.At(delivery, "lat"));
      var lng = Js.Finite(Js.At(delivery, "lng"));
      // Checked as a pair, never per point: reading lat but not lng would misplace the pin.
      bool usable = UsableLatLng(lat, lng);
      deliv = new SnapshotDelivery(Js.Str(Js.At(delivery, "address")), Js.Str(Js.At(delivery, "entrance")),
        Js.Str(Js.At(delivery, "floor")), Js.Str(Js.At(delivery, "apartment")), Js.Str(Js.At(delivery, "doorCode")), Js.Str(Js.At(delivery, "landmark")),
        usable ? lat : null, usable ? lng : null);
    }

    // A known count wins over the cutleryRequested flag.
    var hand = OrderHandoff.FromFields(Js.At(order, "cutlery"),
      Js.At(pickup, "curbside"), Js.At(order, "curbside"), null);
    // A negative or missing count falls through to the cutleryRequested flag.
    var cutlery = hand.Cutlery switch {
      0 => new SnapshotCutlery("none", 0),
      { } n and > 0 => new SnapshotCutlery("count", n),
      _ when Js.IsTrue(Js.At(order, "cutleryRequested")) => new SnapshotCutlery("requested", null),
      _ when Js.IsFalse(Js.At(order, "cutleryRequested")) => new SnapshotCutlery("none", 0),
      _ => new SnapshotCutlery("unknown", null),
    };

    // Staff-entered platform orders are totalled through OrderBillTotal, like any non-platform
    // order.
    var total = TotalOf(order, foreignPlatform, complete, cur);
    if (total is null) lx("total-unknown");
    var pkgFee = Js.At(order, "packagingFee") as JsonObject;
    // Foreign platform orders take the tip from glovo.riderTip; others use tipAmount.
    var tip = foreignPlatform ? Js.At(glovo, "riderTip") : Js.At(order, "tipAmount");
    var payment = PaymentOf(order, foreignPlatform, manualSource && platform, fulfillment, source, total, cur, lx);
    // Platform orders are exempt from the address and phone checks.
    if (fulfillment == "delivery" && !platform && deliv?.Address == null) lx("address-missing");
    if (fulfillment == "delivery" && !platform && guest.Phone == null) lx("phone-missing");

    var tableLabel = Js.Str(Js.At(order, "tableLabel")) ?? Js.Str(Js.At(order, "tableName"));
    // Warnings come out in WarningOrder sequence, and every code raised above is listed there.
    // Money amounts are in minor units of cur, and the packaging fee is read already in minor
    // units.
    return new OrderPrintSnapshot {
      OrderId = orderId, TakenAt = ctx.At, Revision = revision, BasedOn = ctx.BasedOn,
      Complete = complete,
      Warnings = WarningOrder.Where(warnings.Contains).ToList(),
      Location = new SnapshotLocation(string.IsNullOrWhiteSpace(ctx.LocationId) ? null : ctx.LocationId.Trim(),
        string.IsNullOrWhiteSpace(ctx.LocationName) ? null : ctx.LocationName.Trim(), tz),
      Number = number,
      Source = new SnapshotSource(source, manualSource,
        Js.Str(Js.At(Js.At(order, "virtualBrand") as JsonObject, "name"))),
      Fulfillment = fulfillment, TableLabel = tableLabel, State = state, Times = times, Guest = guest,
      Delivery = deliv, Curbside = hand.Curbside,
      Notes = new SnapshotNotes(Js.Str(Js.At(order, "notes")),
        fulfillment == "delivery" ? Js.Str(Js.At(delivery, "notes")) : null),
      Cutlery = cutlery,
      Lines = lr.Lines, CancelledLines = lr.Cancelled,
      Money = new SnapshotMoney(cur, cur is null ? null : PaperMoney.MinorUnitsOf(cur),
        total, MinorOf(Js.At(delivery, "fee"), cur),
        Js.IntOrNull(Js.At(pkgFee, "amountMinor")), MinorOf(tip, cur),
        DiscountOf(order, foreignPlatform, cur), PromoCodesOf(order),
        payment),
      Handoff = new SnapshotHandoff(Js.Str(Js.At(glovo, "pickUpCode")) ?? Js.Str(Js.At(order, "pickupHandoffCode")),
        Js.Str(Js.At(order, "pickupShelf")) ?? Js.Str(Js.At(order, "pickupPlateNumber"))),
    };
  }

  // Drops a tipAmount of exactly 0; everything else passes through unchanged.
  public static JsonObject FromTypedCopy(JsonObject order) {
    // Mutates and returns the same object; a missing, non-numeric or non-zero tipAmount stays in
    // place.
    if (Js.At(order, "tipAmount") is JsonValue jv && Js.Finite(jv) is 0) order.Remove("tipAmount");
    return order;
  }

  // The single, deterministic log line for a snapshot. Pure: the same snapshot always
  // yields the same bytes. Carries only the facts that already landed on the sheet.
  public static string LogFields(OrderPrintSnapshot s) {
    // Fields are space-separated key=value pairs in a fixed order. A null revision prints "-", and
    // an empty warning list prints "warnings=".
    return $"order={s.OrderId} rev={s.Revision?.ToString(CultureInfo.InvariantCulture) ?? "-"} "
      + $"based={s.BasedOn} source={s.Source.Code} "
      + $"fulfillment={s.Fulfillment} state={s.State.Code} payment={s.Money.Payment.State} "
      + $"warnings={string.Join(',', s.Warnings)}";
  }
}
