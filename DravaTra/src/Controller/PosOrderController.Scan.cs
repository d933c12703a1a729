using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Orders.Tracking;
using DravaTra.Scale;
using Garvora.Core.Support;
using Garvora.Orders.Hall;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    private int _weighScreens;
    private (PosWeighRequest Request, CdnMenuItem Item)? _weighing;

    /// <summary>The UI's string table (English when the register gave none).</summary>
    internal PosText Text => _options.Text ?? PosText.En;

    /// <summary>Raised when a weighed item waits for the scale: the weigh screen opens for it.</summary>
    public event Action<PosWeighRequest>? WeighRequested;

    /// <summary>Marks a weigh screen as present, so weighed items go to the scale; disposing the token takes it away.</summary>
    public IDisposable AttachWeighScreen()
    {
        Interlocked.Increment(ref _weighScreens);
        return new Detach(() => Interlocked.Decrement(ref _weighScreens));
    }

    /// <summary>Asks the weigh screen for a weighed item (a newer ask replaces a waiting one); false without a screen.</summary>
    public bool RequestWeigh(CdnMenuItem item)
    {
        if (Volatile.Read(ref _weighScreens) == 0 || !Taking.Value.Active) return false;
        var request = new PosWeighRequest(item.Name, item.Price);
        lock (_gate) _weighing = (request, item);
        WeighRequested?.Invoke(request);
        return true;
    }

    /// <summary>The scale's weight for the waiting item: it is added as a weighed line; null when nothing waits for it.</summary>
    public string? ConfirmWeigh(PosWeighRequest request, double kg)
    {
        CdnMenuItem item;
        lock (_gate)
        {
            if (_weighing is not { } w || !ReferenceEquals(w.Request, request)) return null;
            _weighing = null;
            item = w.Item;
        }
        return kg > 0 ? AddLine(item, new Dictionary<string, string>(), [], kg, true, null, true, null) : null;
    }

    /// <summary>Whether adding the item needs the cashier's choices first (a combo, a variant without default, a required modifier group).</summary>
    public static bool NeedsChoices(CdnMenuItem item) =>
        IsCombo(item)
        || item.VariantGroups.Any(g => g.Variants.Count > 1 && !g.Variants.Any(v => v.IsDefault))
        || item.Modifiers.Any(g => g.Min > 0);

    /// <summary>
    /// The item a scanned code names: the menu's key-in code first, then a product's barcode in the account's catalogue
    /// (the product's variant and price come with it). Nulls when nothing has the code.
    /// </summary>
    public async Task<(CdnMenuItem? Item, ScanSku? Sku)> ItemByCodeAsync(string code, CancellationToken ct)
    {
        var categories = Taking.Value.Categories;
        if (PosItemCode.Find(categories, code) is { } item) return (item, null);
        if (_services.Products is not { } products) return (null, null);
        var catalogue = await products.PeekAsync(ct).ConfigureAwait(false);
        if (catalogue is null || !catalogue.Values.Any(p => HasBarcode(p, code)))
        {
            catalogue = await products.FetchAsync(ct).ConfigureAwait(false);
            ItemCardsRev.Update(r => r + 1);
        }
        if (catalogue?.FirstOrDefault(kv => HasBarcode(kv.Value, code)) is not { Value: { } product, Key: { } id }) return (null, null);
        var menuItem = MenuItem(ViewJson.Str(product["itemId"]) ?? id);
        if (menuItem is null) return (null, null);
        var variant = ViewJson.Str(product["variantId"]);
        return (menuItem, variant is null && ViewJson.Num(product["price"]) is null ? null
            : new ScanSku(variant ?? "", ViewJson.Str(product["label"]), ViewJson.Num(product["price"])));
    }

    private static bool HasBarcode(JsonObject product, string code) =>
        string.Equals(ViewJson.Str(product["barcode"]), code, StringComparison.Ordinal)
        || (product["barcodes"] as JsonArray ?? []).Any(b => b is JsonValue v && v.TryGetValue<string>(out var s) && s == code);

    /// <summary>A new ticket for the goods a guest takes in exchange; the order is sent tied to the refund receipt.</summary>
    public void StartExchange(string refundReceiptId)
    {
        StartNewOrder();
        Update(t => t.Active ? t with { ExchangeForReceiptId = refundReceiptId } : t);
    }

    private sealed class Detach(Action undo) : IDisposable
    {
        private Action? _undo = undo;
        public void Dispose() => Interlocked.Exchange(ref _undo, null)?.Invoke();
    }
}
