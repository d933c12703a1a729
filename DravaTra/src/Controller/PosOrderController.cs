using System.Collections.Concurrent;
using DravaTra.Catalog;
using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

/// <summary>
/// The order controller of the register: it holds the taking screen's state (<see cref="Taking"/>), the view settings
/// of each location, and the ticket's rules — adding items with their options and combos, quantities, guests and
/// courses, discounts, sending to the kitchen and parking. Every change is a new <see cref="TakingUi"/> snapshot.
/// </summary>
public sealed partial class PosOrderController
{
    /// <summary>The category id an item without a category is filed under.</summary>
    public const string UncategorizedCategoryId = "__uncategorized";

    private readonly PosControllerServices _services;
    private readonly PosControllerOptions _options;
    private readonly ConcurrentDictionary<string, PosViewSettings> _views = new(StringComparer.Ordinal);
    private readonly HashSet<string> _sessionLines = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, IReadOnlyList<TableCode>> _tables = new(StringComparer.Ordinal);
    private readonly object _gate = new();
    private string _locale;
    private long _lineSeq;

    public PosOrderController(PosControllerServices services, PosControllerOptions options)
    {
        _services = services;
        _options = options;
        _locale = options.Locale;
        Taking = new StateCell<TakingUi>(new TakingUi { Locale = _locale });
        Taking.Changed += OnTakingForKds;
        Taking.Changed += OnTakingForCoupons;
    }

    /// <summary>The taking screen's state; the screen renders every new value.</summary>
    public StateCell<TakingUi> Taking { get; }

    /// <summary>Raised when a location's view settings are applied (location id, settings).</summary>
    public event Action<string, PosViewSettings>? ViewSettingsLoaded;

    /// <summary>Raised when a tapped item is a combo whose slots must be picked first.</summary>
    public event Action<CdnMenuItem>? ComboAddRequested;

    /// <summary>The language quick tiles are titled in (the UI locale).</summary>
    public string QuickTileNames => _locale;

    /// <summary>Switches the UI locale; the ticket keeps its lines.</summary>
    public void SetLocale(string locale)
    {
        _locale = locale;
        Update(t => t with { Locale = locale });
    }

    // ── view settings ──

    /// <summary>The view settings applied for a location; null before any were loaded.</summary>
    public PosViewSettings? ViewFor(string locationId) => _views.GetValueOrDefault(locationId);

    /// <summary>
    /// Applies a location's view settings as they arrive (a live change or a fresh read): they are re-resolved for this
    /// device, kept for the location, and shown when the ticket is at that location.
    /// </summary>
    public void ApplyLiveViewSettings(string locationId, PosViewSettings view)
    {
        var resolved = view.ForDevice(_services.FormFactor, _services.StationId, [], _services.WorkspaceChoice?.Invoke(locationId));
        _views[locationId] = resolved;
        Update(t => t.Location?.Id == locationId ? t with { View = resolved } : t);
        ViewSettingsLoaded?.Invoke(locationId, resolved);
    }

    /// <summary>Resolves the kept settings again (after a form-factor, screen-size or workspace change), for one location or all.</summary>
    public void ReapplyViewSettings(string? locationId = null)
    {
        foreach (var (loc, view) in _views.ToArray())
            if (locationId is null || loc == locationId) ApplyLiveViewSettings(loc, view);
    }

    // ── menu ──

    /// <summary>The menu item with this id in the ticket's menu; null when the menu has none.</summary>
    public CdnMenuItem? MenuItem(string itemId) =>
        Taking.Value.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == itemId);

    /// <summary>An item's name for an order preview; null when the menu does not know it.</summary>
    public string? PreviewItemName(string itemId) => MenuItem(itemId)?.Name;

    /// <summary>Sets the item's new name and price in the loaded menu and on unsent lines after an item edit was saved.</summary>
    public void ApplyItemEdit(string itemId, string name, double price) => Update(t => t with
    {
        Categories = PatchItems(t.Categories, i => i.Id == itemId ? Copy(i, name: name, price: price) : i),
        Lines = [.. t.Lines.Select(l => l.ItemId == itemId && !l.KitchenLocked && l.Item is { } item
            ? l with { Name = name, ItemPrice = Math.Round(l.ItemPrice - item.Price + price, 2), Item = Copy(item, name: name, price: price) }
            : l)],
    });

    /// <summary>Binds (or unbinds) a barcode to an item in the loaded menu after the server applied it; the code becomes the item's key-in code.</summary>
    public void ApplyBarcodeBind(string code, string itemId, bool bind) => Update(t => t with
    {
        Categories = PatchItems(t.Categories, i =>
            bind && i.Id == itemId ? Copy(i, posCode: code)
            : !bind && i.Id == itemId && string.Equals(i.PosCode, code, StringComparison.OrdinalIgnoreCase) ? Copy(i, posCode: "")
            : bind && i.Id != itemId && string.Equals(i.PosCode, code, StringComparison.OrdinalIgnoreCase) ? Copy(i, posCode: "")
            : i),
    });

    // ── helpers ──

    /// <summary>Applies a change to the state under the controller's lock; an unchanged snapshot raises nothing.</summary>
    private void Update(Func<TakingUi, TakingUi> change)
    {
        lock (_gate)
        {
            var next = change(Taking.Value);
            if (!ReferenceEquals(next, Taking.Value)) Taking.Value = next;
        }
    }

    private string NewLineId() => "l" + Interlocked.Increment(ref _lineSeq).ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "-" + Guid.NewGuid().ToString("N")[..6];

    private void Report(Exception e, string what) => _options.OnError?.Invoke(e, what);

    private static IReadOnlyList<CdnCategory> PatchItems(IReadOnlyList<CdnCategory> categories, Func<CdnMenuItem, CdnMenuItem> patch) =>
        [.. categories.Select(c => new CdnCategory { Id = c.Id, Name = c.Name, ParentId = c.ParentId, Items = [.. c.Items.Select(patch)] })];

    /// <summary>A copy of a menu item with some fields changed (the menu's items are immutable).</summary>
    internal static CdnMenuItem Copy(CdnMenuItem i, string? name = null, double? price = null, string? posCode = null, bool? stoplist = null) => new()
    {
        Id = i.Id, Name = name ?? i.Name, Description = i.Description, Price = price ?? i.Price, Status = i.Status,
        ItemType = i.ItemType, PosCode = posCode is null ? i.PosCode : posCode.Length == 0 ? null : posCode,
        SoldByWeight = i.SoldByWeight, AllowDecimalQty = i.AllowDecimalQty, Stoplist = stoplist ?? i.Stoplist,
        HasImage = i.HasImage, Allergens = i.Allergens, Calories = i.Calories, Proteins = i.Proteins, Fats = i.Fats,
        Carbs = i.Carbs, CookingTime = i.CookingTime, Specs = i.Specs, ComboIncludes = i.ComboIncludes,
        ComboSlots = i.ComboSlots, VariantGroups = i.VariantGroups, Addons = i.Addons, Modifiers = i.Modifiers,
    };
}
