using System.Globalization;
using System.Text;

namespace DravaTra.App.Design.Commands;

/// <summary>
/// The order in which design mode offers the sale screen's commands: most used first for the kind of
/// business (a restaurant reaches for the kitchen, a shop for the price check), then, on this device, by
/// how often each was tapped. Commands it does not rank keep the order they came in. Also the text match
/// of the command search.
/// </summary>
public static class PosCommandRank
{
    /// <summary>Rank of a command nothing ranks: after every ranked one.</summary>
    private const int Unranked = int.MaxValue;

    private static readonly string[] Hospitality =
    [
        "pay", "sendKitchen", "precheck", "splitBill", "openOrders", "discount", "moveLines", "merge", "fireCourse",
        "repeatRound", "kitchenMsg", "equalSplit", "stopList", "lineDiscount", "compItem", "rush", "kitchenReprint",
        "newOrder", "receiptsHistory", "lastReceipt", "switchCashier", "lockScreen", "customerLookup", "promoCode",
        "cancelOrder", "reopen", "repeat", "parkTicket", "fastCheckout", "closeCashShift", "xReport",
    ];

    private static readonly string[] Retail =
    [
        "pay", "fastCheckout", "priceCheck", "qtyMultiplier", "discount", "lineDiscount", "customerLookup", "parkTicket",
        "skuPick", "serialCapture", "openAmountItem", "promoCode", "itemInfo", "receiptsHistory", "lastReceipt",
        "cashDrawerOpen", "clearTicket", "newOrder", "switchCashier", "lockScreen", "closeCashShift", "xReport",
    ];

    private static readonly string[] Services =
    [
        "pay", "customerLookup", "discount", "openAmountItem", "lineDiscount", "parkTicket", "openOrders", "promoCode",
        "splitBill", "receiptsHistory", "lastReceipt", "newOrder", "switchCashier", "lockScreen", "closeCashShift",
    ];

    private static readonly string[] Hotel =
    [
        "pay", "sendKitchen", "precheck", "openOrders", "splitBill", "customerLookup", "discount", "moveLines", "merge",
        "lineDiscount", "compItem", "receiptsHistory", "lastReceipt", "newOrder", "switchCashier", "lockScreen",
    ];

    private static readonly string[] General =
    [
        "pay", "sendKitchen", "precheck", "discount", "splitBill", "openOrders", "fastCheckout", "customerLookup",
        "lineDiscount", "priceCheck", "parkTicket", "receiptsHistory", "lastReceipt", "newOrder", "switchCashier",
        "lockScreen", "closeCashShift", "xReport",
    ];

    private static readonly Dictionary<string[], Dictionary<string, int>> Index =
        new[] { Hospitality, Retail, Services, Hotel, General }.ToDictionary(
            l => l, l => l.Select((id, i) => (id, i)).ToDictionary(x => x.id, x => x.i, StringComparer.Ordinal));

    private static string[] ListFor(string? businessType) => (businessType ?? "").ToLowerInvariant() switch
    {
        "restaurant" or "cafe" or "coffee" or "bar" or "bakery" or "fastfood" or "pizzeria" or "canteen" or "nightclub" => Hospitality,
        "retail" or "shop" or "store" or "grocery" or "pharmacy" => Retail,
        "service" or "services" or "salon" or "beauty" => Services,
        "hotel" => Hotel,
        _ => General,
    };

    /// <summary>
    /// The rank of <paramref name="id"/> in <paramref name="window"/> (lower comes first). A command this device
    /// tapped (<paramref name="taps"/>: id → count) ranks before all others, the most tapped first; then the
    /// business's list ranks the sale screen's commands; anything else is unranked.
    /// </summary>
    public static int RankOf(string? businessType, string window, string id, IReadOnlyDictionary<string, int>? taps = null)
    {
        if (taps is not null && taps.TryGetValue(id, out var n) && n > 0) return -n;
        if (window != "sale") return Unranked;
        return Index[ListFor(businessType)].TryGetValue(id, out var at) ? at : Unranked;
    }

    /// <summary><paramref name="rows"/> in rank order; rows of equal rank keep their order.</summary>
    public static IReadOnlyList<T> Sort<T>(IEnumerable<T> rows, Func<T, string> idOf, string? businessType, string window,
        IReadOnlyDictionary<string, int>? taps) =>
        [.. rows.OrderBy(r => RankOf(businessType, window, idOf(r), taps))];

    /// <summary>
    /// Where <paramref name="id"/> goes in a zone showing <paramref name="order"/>: before the first command that
    /// ranks after it, else at the end. Ids in <paramref name="skip"/> (not on screen) are no anchor.
    /// </summary>
    public static int InsertIndex(IReadOnlyList<string> order, string id, string? businessType, string window,
        IReadOnlyDictionary<string, int>? taps, IReadOnlyCollection<string>? skip)
    {
        var rank = RankOf(businessType, window, id, taps);
        for (var i = 0; i < order.Count; i++)
            if (skip?.Contains(order[i]) != true && RankOf(businessType, window, order[i], taps) > rank) return i;
        return order.Count;
    }

    /// <summary>
    /// Search text as compared: lower case, accents dropped (é → e, й → и), every run of anything but letters
    /// and digits one space, camel-case ids split ("sendKitchen" → "send kitchen").
    /// </summary>
    public static string Normalize(string? text)
    {
        var sb = new StringBuilder();
        var s = (text ?? "").Normalize(NormalizationForm.FormD);
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            if (!char.IsLetterOrDigit(c)) { Space(); continue; }
            if (char.IsUpper(c) && i > 0 && char.IsLower(s[i - 1])) Space();
            sb.Append(char.ToLowerInvariant(c));
        }
        return sb.ToString().Trim();

        void Space()
        {
            if (sb.Length > 0 && sb[^1] != ' ') sb.Append(' ');
        }
    }

    /// <summary>
    /// How well <paramref name="query"/> matches any of <paramref name="fields"/>, best first: 0 a field is the query,
    /// 1 a field starts with it, 2 a word of a field starts with it, 3 each query word starts some word;
    /// null when none of these holds (or the query is empty).
    /// </summary>
    public static int? MatchTier(string query, IReadOnlyList<string?> fields)
    {
        var q = Normalize(query);
        if (q.Length == 0) return null;
        var norm = fields.Select(Normalize).Where(f => f.Length > 0).ToList();
        var words = norm.SelectMany(f => f.Split(' ')).ToList();
        if (norm.Contains(q)) return 0;
        if (norm.Any(f => f.StartsWith(q, StringComparison.Ordinal))) return 1;
        if (words.Any(w => w.StartsWith(q, StringComparison.Ordinal))) return 2;
        return q.Split(' ').All(qw => words.Any(w => w.StartsWith(qw, StringComparison.Ordinal))) ? 3 : null;
    }
}
